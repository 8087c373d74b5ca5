/*
 * Holds one result text and one message text from a server reply.
 */
namespace Plugin.JSONobjects {
    public class Detail {
        public string Result {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }
    }
}
