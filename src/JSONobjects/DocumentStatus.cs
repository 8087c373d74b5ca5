/*
 * Holds a document status entry with its sort sequence and owning project.
 */
namespace Plugin.JSONobjects {
    class DocumentStatus : Item {
        public int Sequence {
            get;
            set;
        }

        public int ProjectID {
            get;
            set;
        }
    }
}
