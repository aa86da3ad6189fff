// Stands in for the hypervisor SDK: a session with the pool held in the lab.
using System;
using System.Linq;

namespace XenAPI
{
    public class Session
    {
        public Session(string host, int port)
        {
            Url = String.Format("https://{0}:{1}/", host, port);
        }

        public Session(string url, string sessionRef)
        {
            Url = url;
            opaque_ref = sessionRef;
        }

        public string Url { get; private set; }

        public object Tag { get; set; }

        internal string opaque_ref { get; private set; }

        /// <summary>The opaque ref of the pool master.</summary>
        public string this_host
        {
            get { return Lab.Read(this, lab => lab.pools.Values.First().master.opaque_ref); }
        }

        /// <summary>
        /// The version is ignored; the credentials are checked against the username and password of
        /// the first pool's master in pool.json.
        /// </summary>
        public void login_with_password(string username, string password, API_Version version)
        {
            opaque_ref = Lab.Change(null, lab =>
            {
                Host master = Lab.Get(lab.hosts, lab.pools.Values.First().master);
                if (username != master.username || password != master.password)
                {
                    throw new Failure("SESSION_AUTHENTICATION_FAILED", username, "Authentication failure");
                }
                string sessionRef = Lab.NewRef();
                lab.sessions.Add(sessionRef);
                return sessionRef;
            });
        }
    }
}
