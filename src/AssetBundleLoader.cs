/*
 * A single long-lived loader fetches the bundle in a coroutine and saves it under the URL's last
 * path segment. It raises the download event whether or not the download succeeded.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// Downloads the asset bundle from bundleURL into persistentDataPath and reports the outcome
    /// through EventManager.OnAssetBundleDownloaded.
    /// </summary>
    public class AssetBundleLoader : MonoBehaviour
    {
        private static AssetBundleLoader _instance;

        public string bundleURL = "http://localhost:8000/AssetBundles/aom_assets";

        public static AssetBundleLoader Instance { get { return _instance; } }

        private void Awake()
        {
            // The last instance to wake becomes Instance, and its object survives scene loads.
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void InitAssetBundle()
        {
            StartCoroutine(DownloadBundle(bundleURL));
        }

        private IEnumerator DownloadBundle(string url)
        {
            WWW www = new WWW(url);
            yield return www;

            // An empty body counts as a failure even when there is no error, and nothing is
            // written in that case; on success an existing file of the same name is overwritten.
            bool success = www.error == null && www.bytes.Length > 0;
            if (success)
            {
                File.WriteAllBytes(Path.Combine(Application.persistentDataPath, Path.GetFileName(url)), www.bytes);
            }
            else
            {
                Debug.LogError("Asset bundle download fail - " + www.error);
            }
            EventManager.AssetBundleDownloaded(success);
        }
    }
}
