/*
 * Top-level server reply: action type, result, message, and lists of items and details.
 */
using System.Collections.Generic;

namespace Plugin.JSONobjects {
    public class RootObject {
        public string ActionType {
            get;
            set;
        }

        public string Result {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }

        /// <summary>
        /// Items are typed as the base Item. Subclass fields survive only when a converter such as
        /// ItemDeserializer picks the subclass.
        /// </summary>
        public List<Item> Items {
            get;
            set;
        }

        public List<Detail> Details {
            get;
            set;
        }
    }
}
