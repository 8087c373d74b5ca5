/*
 * Holds yes/no permission flags for a folder, filled from JSON by matching property names; any
 * flag the JSON omits stays false.
 */
namespace Plugin.JSONobjects {
    public class Access {
        public bool VIEW {
            get;
            set;
        }

        /// <summary>
        /// Most actions come in a plain form and an _OWN form. The class keeps them as two
        /// independent flags and nothing here ties their values together.
        /// </summary>
        public bool VIEW_OWN {
            get;
            set;
        }

        public bool PRINT {
            get;
            set;
        }

        public bool DOWNLOAD {
            get;
            set;
        }

        public bool ADD {
            get;
            set;
        }

        public bool ADD_REVISION {
            get;
            set;
        }

        public bool ADD_REVISION_OWN {
            get;
            set;
        }

        public bool ANNOTATE {
            get;
            set;
        }

        public bool EDIT {
            get;
            set;
        }

        public bool EDIT_OWN {
            get;
            set;
        }

        public bool DELETE {
            get;
            set;
        }

        public bool DELETE_OWN {
            get;
            set;
        }

        public bool ATTACH_WORKFLOW {
            get;
            set;
        }

        public bool ATTACH_WORKFLOW_OWN {
            get;
            set;
        }

        /// <summary>
        /// ADD_SUBFOLDER has no _OWN counterpart.
        /// </summary>
        public bool ADD_SUBFOLDER {
            get;
            set;
        }

        public bool SHARE {
            get;
            set;
        }

        public bool SHARE_OWN {
            get;
            set;
        }

        /// <summary>
        /// The form and workflow flags follow the same plain/_OWN pattern as the others.
        /// </summary>
        public bool ATTACH_FORM {
            get;
            set;
        }

        public bool ATTACH_FORM_OWN {
            get;
            set;
        }
    }
}
