using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// The field guide (gallery) scene's manager; Instance is null outside that scene.
    /// </summary>
    public class FieldGuideManager : MonoBehaviour
    {
        private static FieldGuideManager _instance;

        public static FieldGuideManager Instance { get { return _instance; } }

        private void Awake()
        {
            _instance = this;
        }
    }
}
