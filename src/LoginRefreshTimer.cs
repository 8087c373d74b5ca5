using System.Threading;

namespace Plugin
{
    /// <summary>
    /// Singleton that logs in again on a timer to keep the session alive.
    /// </summary>
    class LoginRefreshTimer
    {
        Timer timer;
        /// <summary>
        /// 15 * 60 * 1000 = 900000 ms.
        /// </summary>
        static int time = 15 * 60 * 1000; //Keep Login alive, by logging in every 15min
        private static LoginRefreshTimer instance = null;

        private string Username = null;
        private string Password = null;
        private string Server = null;
        private bool proxyChecked = false;

        private LoginRefreshTimer() { }

        public static LoginRefreshTimer Instance
        {
            get
            {
                // if static instance is null, create a new instance
                if (instance == null)
                   instance = new LoginRefreshTimer();
                return instance;
            }
        }

        public void init(string Username, string Password, string Server, bool proxyChecked)
        {
            this.Username = Username;
            this.Password = Password;
            this.Server = Server;
            this.proxyChecked = proxyChecked;
            // An infinite period fires once; each callback rearms the timer itself.
            timer = new Timer((_) => { callBack(); }, null, time, Timeout.Infinite);
        }

        /// <summary>
        /// Call only after init, as timer is null before. Waits for a refresh in progress, so none
        /// runs on with cleared credentials or into the disposed timer.
        /// </summary>
        public void stop()
        {
            lock (this)
            {
                timer.Dispose();
                Username = null;
                Password = null;
                Server = null;
                proxyChecked = false;
            }
        }

        public void resetTimer()
        {
            timer.Change(time, Timeout.Infinite);
        }

        private void callBack()
        {
            lock (this)
            {
                // A run that was already due when stop disposed the timer finds the credentials
                // cleared.
                if (Server == null)
                    return;
                try
                {
                    Network.Instance.logon(Username, Password, Server, proxyChecked);
                }
                catch (System.Exception)
                {
                    // A refresh that fails, e.g. while the network is down, is tried again at the next
                    // interval.
                }
                // Rearmed after logon returns, so runs never overlap and the gap is measured from the
                // end of each logon.
                this.timer.Change(time, Timeout.Infinite);
            }
        }
    }
}
