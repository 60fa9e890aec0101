using System.Collections.Generic;
using System.Linq;

namespace Alritix.AOM
{
    public static class GalleryCore
    {
        /// <summary>
        /// Girl G00n is unlocked by key_00n.
        /// </summary>
        public static readonly List<Gallery> Girls = Enumerable.Range(1, 6).Select(i => new Gallery("G00" + i, "key_00" + i)).ToList();
    }
}
