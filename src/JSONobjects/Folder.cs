using System.Collections.Generic;

namespace Plugin.JSONobjects {
    /// <summary>
    /// Describes a folder node from the server, extending Item with path, parent, project,
    /// permission flags and child counts.
    /// </summary>
    public class Folder : Item {
        public string Path {
            get;
            set;
        }

        public string Type {
            get;
            set;
        }

        public int ParentID {
            get;
            set;
        }

        public int ProjectID {
            get;
            set;
        }

        public Access Access {
            get;
            set;
        }

        /// <summary>
        /// Apps is typed as a list of object, so each entry keeps whatever JSON shape the server
        /// sends.
        /// </summary>
        public List<object> Apps {
            get;
            set;
        }

        public bool CanAddReservation {
            get;
            set;
        }

        public int NrChildren {
            get;
            set;
        }

        public int NrRepositoryLinks {
            get;
            set;
        }
    }
}
