/*
 * Typed accessors over a Parse UserSummary row. Each getter reads its lower-case key through
 * GetProperty, so a field the row lacks reads as null or 0. Each setter changes only the local
 * object until it is saved.
 */
using Parse;

namespace Alritix.AOM
{
    /// <summary>
    /// Links this type to the UserSummary class on Parse, so queries for UserSummary return these
    /// objects.
    /// </summary>
    [ParseClassName("UserSummary")]
    public class UserSummary : ParseObject
    {
        public ParseUser User
        {
            get { return GetProperty<ParseUser>("user"); }
            set { SetProperty(value, "user"); }
        }

        public string DisplayName
        {
            get { return GetProperty<string>("displayName"); }
            set { SetProperty(value, "displayName"); }
        }

        public int FriendPoint
        {
            get { return GetProperty<int>("friendPoint"); }
            set { SetProperty(value, "friendPoint"); }
        }

        public int FriendLimit
        {
            get { return GetProperty<int>("friendLimit"); }
            set { SetProperty(value, "friendLimit"); }
        }

        public int Ruby
        {
            get { return GetProperty<int>("ruby"); }
            set { SetProperty(value, "ruby"); }
        }

        public int Gem
        {
            get { return GetProperty<int>("gem"); }
            set { SetProperty(value, "gem"); }
        }

        public int Moecrystal
        {
            get { return GetProperty<int>("moecrystal"); }
            set { SetProperty(value, "moecrystal"); }
        }
    }
}
