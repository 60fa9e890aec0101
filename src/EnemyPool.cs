namespace Alritix.AOM
{
    public class EnemyPool
    {
        /// <summary>
        /// The gallery girl that the key unlocks becomes available to meet.
        /// </summary>
        public void KeyUnlock(string keyId)
        {
            foreach (Gallery gallery in GalleryCore.Girls)
            {
                if (gallery.KeyId == keyId && gallery.Status == (int)MonsterGirlStatus.NeverShow)
                {
                    gallery.RestoreGirlsStatus((int)MonsterGirlStatus.Showed, gallery.Exp, gallery.ReachedBreakLevel);
                }
            }
        }
    }
}
