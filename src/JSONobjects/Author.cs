/*
 * Holds the type tag, numeric ID and display name of a document's author.
 */
namespace Plugin.JSONobjects {
    public class Author {
        public string ObjectType {
            get;
            set;
        }

        public int ID {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }
    }
}
