/*
 * Holds default accept, accept-language and user-agent header values as plain mutable strings with
 * no validation; CurrentContext shares a single instance.
 */
namespace Headers
{
    internal class HeaderSet
    {
        /// <summary>
        /// All three fields stay null until set.
        /// </summary>
        private string accept;
        private string acceptLanguage;
        private string userAgent;

        public string Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        public string GetAcceptLanguage()
        {
            return acceptLanguage;
        }

        public void SetAcceptLanguage(string o)
        {
            acceptLanguage = o;
        }

        public string GetUserAgent()
        {
            return userAgent;
        }

        public void SetUserAgent(string o)
        {
            userAgent = o;
        }
    }
}
