/*
 * Initializes the Soomla store with a new AOMAssets when InitSoomlaStore is called.
 */
using Soomla.Store;

namespace Alritix.AOM
{
    public class SoomlaInitializer
    {
        public void InitSoomlaStore()
        {
            SoomlaStore.Initialize(new AOMAssets());
        }
    }
}
