/*
 * Typed access to a stored notice row, mapping order, image URL, text and link to fields of the
 * same lowercase names. GameInstaller registers it for queries.
 */
using Parse;

namespace Alritix.AOM
{
    [ParseClassName("Notice")]
    public class Notice : ParseObject
    {
        public int Order
        {
            get { return GetProperty<int>("order"); }
            set { SetProperty(value, "order"); }
        }

        public string ImageURL
        {
            get { return GetProperty<string>("imageURL"); }
            set { SetProperty(value, "imageURL"); }
        }

        public string Text
        {
            get { return GetProperty<string>("text"); }
            set { SetProperty(value, "text"); }
        }

        public string URL
        {
            get { return GetProperty<string>("url"); }
            set { SetProperty(value, "url"); }
        }
    }
}
