using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// Keeps whether ads are turned off. The ad service itself is not part of this build.
    /// </summary>
    public class AdMobManager : MonoBehaviour
    {
        private const string PP_NO_ADS = "PP_NO_ADS";
        private static AdMobManager _instance;

        public static AdMobManager Instance { get { return _instance; } }

        public bool ShouldNoADs
        {
            get { return PlayerPrefs.GetInt(PP_NO_ADS, 0) == 1; }
            set { PlayerPrefs.SetInt(PP_NO_ADS, value ? 1 : 0); }
        }

        private void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
