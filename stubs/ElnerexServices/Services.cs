// Stand-in for the Elnerex web services that the web utilities call: the configuration document,
// sign-in, publishing, sign-out, web conferences and e-mail notifications (and, in
// Transformation.cs, the transformation service that the Player export add-in calls). It listens
// on the loopback address and port it is given, accepts the one user name and password it is
// given, keeps what it is sent in memory, and prints each request it answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ElnerexServices
{
    /// <summary>
    /// The services on one HttpListener, answering one request at a time.
    /// </summary>
    public partial class Services : IDisposable
    {
        #region Members

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user;
        private readonly string _password;
        private int _lastId;

        /// <summary>
        /// Each request answered, as "METHOD /path?query status".
        /// </summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>
        /// Sessions signed in and not signed out, each with its user.
        /// </summary>
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();

        /// <summary>
        /// What was published, by the ID given back: the query string and the body posted.
        /// </summary>
        public readonly Dictionary<string, KeyValuePair<string, string>> Published = new Dictionary<string, KeyValuePair<string, string>>();

        /// <summary>
        /// Meetings created, by meeting id, each with the session that created it.
        /// </summary>
        public readonly Dictionary<string, string> Meetings = new Dictionary<string, string>();

        /// <summary>
        /// The bodies of the e-mail notifications posted.
        /// </summary>
        public readonly List<string> Notifications = new List<string>();

        #endregion

        public Services(string address, int port, string user, string password)
        {
            BaseUrl = string.Format("http://{0}:{1}/", address, port);
            _listener.Prefixes.Add(BaseUrl);
            _user = user;
            _password = password;
            LoadClientRestrictions();
        }

        public string BaseUrl { get; private set; }

        public void Start()
        {
            _listener.Start();
            Thread serving = new Thread(Serve);
            serving.IsBackground = true;
            serving.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }

                int status;
                try
                {
                    status = Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    status = Reply(context, 500, new XElement("Error", e.Message));
                }
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + status;
                Console.WriteLine(request);
                lock (Requests)
                {
                    Requests.Add(request);
                }
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string root = request.Url.GetLeftPart(UriPartial.Authority);
            string session;

            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "GET /configuration":
                    return Reply(context, 200, Configuration(root));
                case "GET /list":
                    // Sign-in: PublishingClient.GetMJSessionID asks the published maps address
                    // without its "/publish".
                    return SignIn(context) == null ? 401 : Reply(context, 200, new XElement("SignedIn", _user));
                case "POST /lws/publish":
                    if (SignIn(context) == null)
                    {
                        return 401;
                    }
                    string id = NextId();
                    Published[id] = new KeyValuePair<string, string>(request.Url.Query, body);
                    return Reply(context, 200, new XElement("Published", new XElement("ID", id)));
                case "GET /signout":
                    session = request.QueryString["MJSESSIONID"];
                    return Reply(context, 200, new XElement("SignedOut", session != null && Sessions.Remove(session)));
                case "POST /conference/init":
                    return Reply(context, 200, Conference(Form(body), root, request.Headers["Accept-Language"]));
                case "POST /transformation":
                    return Transform(context, body);
                case "POST /notify":
                    Notifications.Add(body);
                    return Reply(context, 200, new XElement("Notified"));
                default:
                    return Reply(context, 404, new XElement("Error", 404));
            }
        }

        /// <summary>
        /// The document ConfigurationClient reads, with this stand-in's own address for each
        /// service.
        /// </summary>
        private static XElement Configuration(string root)
        {
            return new XElement("configuration",
                new XElement("transformation_services", new XAttribute("key", TransformationKey), root + "/transformation"),
                new XElement("published_maps", root + "/publish/list"),
                new XElement("manage_accounts", root + "/accounts/manage"),
                new XElement("invite_users", root + "/accounts/invite"),
                new XElement("publishing", root + "/lws/publish"),
                new XElement("web_conference", root + "/conference/init"),
                new XElement("share_this", root + "/publish/share"),
                new XElement("email_notification", root + "/notify"),
                new XElement("hyperlink_launcher", root + "/openlink"),
                new XElement("sign_out", root + "/signout"),
                new XElement("share_registration", root + "/accounts/register"),
                new XElement("forgot_password", root + "/accounts/forgotpassword"),
                new XElement("provisioning", root + "/provisioning"));
        }

        /// <summary>
        /// Checks HTTP Basic credentials and starts a session for them, named in the MJSESSIONID
        /// header. Wrong or missing credentials are answered with 401 and a Basic challenge.
        /// </summary>
        private string SignIn(HttpListenerContext context)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_user + ":" + _password));
            if (context.Request.Headers["Authorization"] != expected)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Elnerex\"");
                Reply(context, 401, new XElement("Error", 401));
                return null;
            }
            string session = Guid.NewGuid().ToString("N");
            Sessions[session] = _user;
            context.Response.AddHeader("MJSESSIONID", session);
            return session;
        }

        /// <summary>
        /// Creates a meeting for a form that names a session this stand-in issued.
        /// </summary>
        private XElement Conference(Dictionary<string, string> form, string root, string locale)
        {
            string session;
            if (!form.TryGetValue("MJSESSIONID", out session) || !Sessions.ContainsKey(session))
            {
                return new XElement("Conference",
                    new XElement("Error", 401),
                    new XElement("ErrorMsg", "Sign in to start a web conference."));
            }
            string meeting = NextId();
            string client;
            form.TryGetValue("ClientId", out client);
            Meetings[meeting] = session;
            return new XElement("Conference",
                new XElement("Version", "1.0"),
                new XElement("RequestId", Guid.NewGuid()),
                new XElement("ClientId", client),
                new XElement("SessionId", session),
                new XElement("MeetingId", meeting),
                new XElement("ModeratorId", Sessions[session]),
                new XElement("MeetingUrl", root + "/conference/" + meeting + "?locale=" + Uri.EscapeDataString(locale ?? "")));
        }

        private static Dictionary<string, string> Form(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Replace('+', ' ').Split(new char[] { '=' }, 2);
                form[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            return form;
        }

        private string NextId()
        {
            return Interlocked.Increment(ref _lastId).ToString();
        }

        private static int Reply(HttpListenerContext context, int status, XElement content)
        {
            return Reply(context, status, Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting)), "text/xml; charset=utf-8");
        }

        private static int Reply(HttpListenerContext context, int status, byte[] content, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            return status;
        }
    }
}
