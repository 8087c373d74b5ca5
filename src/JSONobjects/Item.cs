/*
 * Base record with type tag, ID and name, which every server item shares.
 */
namespace Plugin.JSONobjects {
    public class Item {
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
