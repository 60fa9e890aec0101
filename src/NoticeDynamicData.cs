using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// One notice page ready to show: its image, subtitle and link.
    /// </summary>
    public class NoticeDynamicData
    {
        public Sprite sprite;
        public string subtitle;
        public string url;
    }
}
