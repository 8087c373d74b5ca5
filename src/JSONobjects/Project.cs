/*
 * Describes a project from the server: contact and location text, admin and trial settings, size
 * figures, and its default document status.
 */
namespace Plugin.JSONobjects {
    class Project : Item {
        public string Details {
            get;
            set;
        }

        public int CreatedByID {
            get;
            set;
        }

        public string Address {
            get;
            set;
        }

        public string City {
            get;
            set;
        }

        public int CountryID {
            get;
            set;
        }

        public int AdminRoleID {
            get;
            set;
        }

        public string LogoName {
            get;
            set;
        }

        public string Zip {
            get;
            set;
        }

        public bool IsTrial {
            get;
            set;
        }

        public bool CanAddRepository {
            get;
            set;
        }

        /// <summary>
        /// DefaultDocumentStatusID and DefaultDocumentStatus arrive as separate fields, and nothing
        /// here checks that they agree.
        /// </summary>
        public int DefaultDocumentStatusID {
            get;
            set;
        }

        public int NrChildren {
            get;
            set;
        }

        public bool CanSeeOtherUsers {
            get;
            set;
        }

        public int RevisionCounterType {
            get;
            set;
        }

        /// <summary>
        /// UploadWindow passes AdminFieldsPresent as the third argument when it builds a project's
        /// tree node.
        /// </summary>
        public bool AdminFieldsPresent {
            get;
            set;
        }

        /// <summary>
        /// Size and SizeLimit are plain ints, and nothing here compares them.
        /// </summary>
        public int SizeLimit {
            get;
            set;
        }

        public int Size {
            get;
            set;
        }

        /// <summary>
        /// EndDate stays a raw string, with no date parsing.
        /// </summary>
        public string EndDate {
            get;
            set;
        }

        public int FirstDayOfWeek {
            get;
            set;
        }

        /// <summary>
        /// Typed as object, so Newtonsoft leaves this value as a raw JSON token rather than a
        /// DocumentStatus.
        /// </summary>
        public object DefaultDocumentStatus {
            get;
            set;
        }
    }
}
