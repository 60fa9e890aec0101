/*
 * Adapts a ParseUser to IUser, exposing its object id as UserId; the email is null when the field
 * is absent or not text.
 */
using Parse;

namespace Alritix.AOM
{
    public class ParseUserWrapper : IUser
    {
        private readonly ParseUser _user;

        public ParseUserWrapper(ParseUser user)
        {
            _user = user;
        }

        public string Username { get { return _user.Username; } }

        public string UserId { get { return _user.ObjectId; } }

        public string UserEmail { get { return _user.ContainsKey("email") ? _user["email"] as string : null; } }
    }
}
