/*
 * A stored friendship row that pairs one user with a friend; FriendService queries these rows by
 * user and creates them in AddFriend.
 */
using Parse;

namespace Alritix.AOM
{
    [ParseClassName("FriendRelation")]
    public class FriendRelation : Entity
    {
        public ParseUser User
        {
            get { return GetProperty<ParseUser>("user"); }
            set { SetProperty(value, "user"); }
        }

        public ParseUser Friend
        {
            get { return GetProperty<ParseUser>("friend"); }
            set { SetProperty(value, "friend"); }
        }
    }
}
