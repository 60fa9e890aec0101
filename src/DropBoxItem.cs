using System.Collections.Generic;
using Parse;

namespace Alritix.AOM
{
    /// <summary>
    /// A gift waiting in a user's drop box. Type is a DropBoxItemType name; Value is the amount, or
    /// the item id for packages and artifacts; Title maps a language code to its title.
    /// </summary>
    [ParseClassName("DropBoxItem")]
    public class DropBoxItem : ParseObject
    {
        public ParseUser User
        {
            get { return GetProperty<ParseUser>("user"); }
            set { SetProperty(value, "user"); }
        }

        public string Type
        {
            get { return GetProperty<string>("type"); }
            set { SetProperty(value, "type"); }
        }

        public IDictionary<string, string> Title
        {
            get { return GetProperty<IDictionary<string, string>>("title"); }
            set { SetProperty(value, "title"); }
        }

        public string Msg
        {
            get { return GetProperty<string>("msg"); }
            set { SetProperty(value, "msg"); }
        }

        public string Value
        {
            get { return GetProperty<string>("value"); }
            set { SetProperty(value, "value"); }
        }
    }
}
