/*
 * Maps a duel row to typed properties, each reading and writing the stored field named in its
 * string, so renaming a string detaches the property from existing rows.
 */
using System;
using Parse;

namespace Alritix.AOM
{
    /// <summary>
    /// One friend duel: the sender's score, then the receiver's once played (ReceivedAt stays
    /// DateTime.MinValue until then), and each side's claim of the result.
    /// </summary>
    [ParseClassName("BattleLog")]
    public class BattleLog : Entity
    {
        public ParseUser Sender
        {
            get { return GetProperty<ParseUser>("sender"); }
            set { SetProperty(value, "sender"); }
        }

        public ParseUser Receiver
        {
            get { return GetProperty<ParseUser>("receiver"); }
            set { SetProperty(value, "receiver"); }
        }

        /// <summary>
        /// Scores are plain ints; the entity compares nothing itself, so deciding the outcome from
        /// SenderScore and ReceiverScore falls to whoever writes SenderWin.
        /// </summary>
        public int SenderScore
        {
            get { return GetProperty<int>("senderScore"); }
            set { SetProperty(value, "senderScore"); }
        }

        public int ReceiverScore
        {
            get { return GetProperty<int>("receiverScore"); }
            set { SetProperty(value, "receiverScore"); }
        }

        public DateTime ReceivedAt
        {
            get { return GetProperty<DateTime>("receivedAt"); }
            set { SetProperty(value, "receivedAt"); }
        }

        /// <summary>
        /// Flags are stored as independent booleans; the type sets none of them and checks no
        /// combination, so callers keep the claims and the result consistent with each other.
        /// </summary>
        public bool Expired
        {
            get { return GetProperty<bool>("expired"); }
            set { SetProperty(value, "expired"); }
        }

        public bool SenderClaim
        {
            get { return GetProperty<bool>("senderClaim"); }
            set { SetProperty(value, "senderClaim"); }
        }

        public bool ReceiverClaim
        {
            get { return GetProperty<bool>("receiverClaim"); }
            set { SetProperty(value, "receiverClaim"); }
        }

        public bool SenderWin
        {
            get { return GetProperty<bool>("senderWin"); }
            set { SetProperty(value, "senderWin"); }
        }
    }
}
