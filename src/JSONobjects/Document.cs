/*
 * Describes a document revision as the server sends it, extending Item with folder, author,
 * revision, size, status and page fields. UploadWindow reads Name, ID, FolderID and DocumentID
 * from it.
 */
namespace Plugin.JSONobjects {
    public class Document : Item {
        public int FolderID {
            get;
            set;
        }

        public int NrRevisions {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public int AuthorID {
            get;
            set;
        }

        public Author Author {
            get;
            set;
        }

        /// <summary>
        /// Uploaded keeps the raw JSON string, and no date parsing happens here.
        /// </summary>
        public string Uploaded {
            get;
            set;
        }

        public int RevisionNr {
            get;
            set;
        }

        public string RevisionName {
            get;
            set;
        }

        public int RevisionID {
            get;
            set;
        }

        public bool IsLastRevision {
            get;
            set;
        }

        /// <summary>
        /// Size is an int, so it cannot hold a byte count above int.MaxValue.
        /// </summary>
        public int Size {
            get;
            set;
        }

        public int StatusID {
            get;
            set;
        }

        public int ConversionStatus {
            get;
            set;
        }

        public int NumPages {
            get;
            set;
        }

        /// <summary>
        /// DocumentID is a value separate from the inherited ID. UploadWindow stores both, as
        /// decimal strings, in its file table.
        /// </summary>
        public int DocumentID {
            get;
            set;
        }

        public int NrAnnotations {
            get;
            set;
        }

        public bool Has3DModel {
            get;
            set;
        }

        public bool HasExtra {
            get;
            set;
        }
    }
}
