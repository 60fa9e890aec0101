namespace Alritix.AOM
{
    /// <summary>
    /// One gallery girl: her status (a MonsterGirlStatus), exp and break level, and the key that
    /// unlocks her.
    /// </summary>
    public class Gallery
    {
        public Gallery(string id, string keyId)
        {
            Id = id;
            KeyId = keyId;
            RestoreGirlsStatus(0, 0, 1);
        }

        public string Id { get; private set; }
        public string KeyId { get; private set; }
        public int Status { get; private set; }
        public int Exp { get; private set; }
        public int ReachedBreakLevel { get; private set; }

        public void RestoreGirlsStatus(int status, int exp, int reachedBreakLevel)
        {
            Status = status;
            Exp = exp;
            ReachedBreakLevel = reachedBreakLevel;
        }
    }
}
