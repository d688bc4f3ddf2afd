/*
 * Calls the web clients against a local Services host on a free loopback port that accepts one
 * test user and password. Each test starts its own host and fetches the base URLs from the host's
 * configuration endpoint, so every later client call goes to addresses the host handed out, and
 * the host's recorded requests, sessions, publications and meetings show what arrived. Unanswered
 * builds addresses on a port nothing listens on, so tests can compare how each client reports an
 * unreachable server with a missing path or a refused sign-in.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Elnerex.Web.Utilities;
using ElnerexServices;
using Xunit;

namespace Elnerex.Tests
{
    /// <summary>
    /// Calls the web clients against the services stand-in, started on a free loopback port.
    /// </summary>
    public class WebUtilitiesTests : IDisposable
    {
        private readonly Services _services;
        private readonly SmjBaseUrls _urls;

        public WebUtilitiesTests()
        {
            // The host accepts only this user name and password; other tests pass a wrong password
            // to get Unauthorized.
            _services = new Services("127.0.0.1", FreePort(), "alice", "secret");
            _services.Start();
            // Fetched once per test instance; the configuration test checks what came back.
            _urls = new ConfigurationClient().GetBaseUrls(_services.BaseUrl + "configuration");
        }

        public void Dispose()
        {
            _services.Dispose();
        }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        internal static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // port is left for the caller.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Unanswered(string path)
        {
            // Connections to this address are refused, which drives each client into its
            // unreachable-server branch.
            return "http://127.0.0.1:" + FreePort() + path;
        }

        private string SignIn()
        {
            // Returns only the session ID; a wrong password would give an empty one.
            return new PublishingClient().GetMJSessionID(_urls.PublishedMapsUrl, "alice", "secret").MJSessionID;
        }

        [Fact]
        public void HttpRequestPostsAFormAndReportsTheStatus()
        {
            HTTPRequest request = new HTTPRequest();
            request.SetURL(_urls.EmailNotificationHandlerUrl);
            request.SetPostData("to=bob%40example.org");
            // The posted body reaches the handler unchanged, still percent-encoded.
            Assert.Equal(EmjHTTPResponseCode.OK, request.MakeRequest(false, null, null));
            Assert.Equal(new[] { "to=bob%40example.org" }, _services.Notifications);

            request.SetURL(_services.BaseUrl + "missing");
            // A missing path and a refused connection both come back as InternalServerError, so
            // MakeRequest's result does not tell them apart.
            Assert.Equal(EmjHTTPResponseCode.InternalServerError, request.MakeRequest(false, null, null));
            request.SetURL(Unanswered("/notify"));
            Assert.Equal(EmjHTTPResponseCode.InternalServerError, request.MakeRequest(false, null, null));
        }

        [Fact]
        public void TheConfigurationComesFromTheServiceOrFallsBackToTheBuiltInOne()
        {
            // Every URL here is built on the host's BaseUrl, so these values came from the
            // service's answer rather than the built-in ones.
            Assert.True(_urls.Succeeded);
            Assert.Equal(_services.BaseUrl + "transformation", _urls.TransformationServicesUrl);
            Assert.Equal("Alg1", _urls.TransformationServicesKey);
            Assert.Equal(_services.BaseUrl + "accounts/invite", _urls.InviteUsersUrl);
            Assert.Equal(_services.BaseUrl + "provisioning", _urls.GlobalCatalogUrl);
            Assert.Equal(_services.BaseUrl + "accounts/forgotpassword", _urls.ForgotPasswordUrl);

            ConfigurationClient client = new ConfigurationClient();
            Assert.True(client.GetBaseUrls(_services.BaseUrl + "configuration").Succeeded);
            // Empty, null, refused and missing addresses each give Succeeded false and the
            // built-in URLs, checked here by two of them.
            foreach (string address in new[] { "", null, Unanswered("/configuration"), _services.BaseUrl + "missing" })
            {
                SmjBaseUrls fallback = client.GetBaseUrls(address);
                Assert.False(fallback.Succeeded);
                Assert.Equal("https://trxplayer.vendor.example/AggregateHandler/AggregateHandler.ashx", fallback.TransformationServicesUrl);
                Assert.Equal("https://catalyst.vendor.example/signout", fallback.SignOutUrl);
            }
        }

        [Fact]
        public void SignInGivesASessionOrUnauthorized()
        {
            PublishingClient client = new PublishingClient();
            GetMjSessionidResponse session = client.GetMJSessionID(_urls.PublishedMapsUrl, "alice", "secret");
            Assert.Equal(EmjHTTPResponseCode.OK, session.StatusCode);
            // The host records each session it issues against the user who signed in.
            Assert.Equal("alice", _services.Sessions[session.MJSessionID]);

            session = client.GetMJSessionID(_urls.PublishedMapsUrl, "alice", "wrong");
            Assert.Equal(EmjHTTPResponseCode.Unauthorized, session.StatusCode);
            // A refused sign-in yields an empty session ID, not null.
            Assert.Equal("", session.MJSessionID);
            // An unreachable server gives ExpectationFailed here, unlike HTTPRequest's
            // InternalServerError.
            Assert.Equal(EmjHTTPResponseCode.ExpectationFailed, client.GetMJSessionID(Unanswered("/publish/list"), "alice", "secret").StatusCode);
        }

        [Fact]
        public void MapsArePublishedAgainAndAgainByOneClient()
        {
            PublishingClient client = new PublishingClient();
            // PublishDocument signs in on its own, so its response carries a session ID the host
            // knows.
            PublishResponse first = client.PublishDocument("plan.xmmap", "<map>plan</map>", _urls.PublishingUrl, "alice", "secret", true, null, null, false);
            PublishResponse second = client.PublishDocument("to do & more #2.xmmap", "<map>todo</map>", _urls.PublishingUrl, "alice", "secret", false, null, null, false);

            Assert.Equal(EmjHTTPResponseCode.OK, first.StatusCode);
            Assert.Equal(EmjHTTPResponseCode.OK, second.StatusCode);
            Assert.True(_services.Sessions.ContainsKey(first.MJSessionID));
            // The host keys each publication by its query string: Copy mirrors the bool argument,
            // and the file name is percent-encoded, turning space, & and # into %20, %26 and %23.
            Assert.Equal("?Copy=true&filename=plan.xmmap", _services.Published[first.PublishedID].Key);
            Assert.Equal("<map>plan</map>", _services.Published[first.PublishedID].Value);
            Assert.Equal("?Copy=false&filename=to%20do%20%26%20more%20%232.xmmap", _services.Published[second.PublishedID].Key);
        }

        [Fact]
        public void PublishingNeedsTheRightCredentials()
        {
            PublishingClient client = new PublishingClient();
            // An empty password or a null user name is rejected before anything is sent, giving
            // PreconditionFailed with no publish request reaching the host.
            Assert.Equal(EmjHTTPResponseCode.PreconditionFailed, client.PublishDocument("a.xmmap", "<map/>", _urls.PublishingUrl, "alice", "", true, null, null, false).StatusCode);
            Assert.Equal(EmjHTTPResponseCode.PreconditionFailed, client.PublishDenaliDocument("a", 1, "w", 2, "d", 3, _urls.PublishingUrl, null, "secret", true, null, null, false).StatusCode);
            Assert.Empty(_services.Requests.FindAll(r => r.Contains("publish")));

            // A wrong password gets as far as the host, which answers Unauthorized and stores
            // nothing.
            Assert.Equal(EmjHTTPResponseCode.Unauthorized, client.PublishDocument("a.xmmap", "<map/>", _urls.PublishingUrl, "alice", "wrong", true, null, null, false).StatusCode);
            Assert.Equal(EmjHTTPResponseCode.Unauthorized, client.PublishDenaliDocument("a", 1, "w", 2, "d", 3, _urls.PublishingUrl, "alice", "wrong", true, null, null, false).StatusCode);
            Assert.Empty(_services.Published);
        }

        [Fact]
        public void AWorkspaceDocumentsReferenceIsPublished()
        {
            PublishResponse published = new PublishingClient().PublishDenaliDocument("{AC-1}", 17, "{WS-2}", 23, "{DOC-3}", 42,
                _urls.PublishingUrl, "alice", "secret", true, null, null, false);

            Assert.Equal(EmjHTTPResponseCode.OK, published.StatusCode);
            string reference = _services.Published[published.PublishedID].Value;
            // The reference XML carries the IDs without braces, "{DOC-3}" becoming "DOC-3", and
            // the numbers as passed.
            Assert.Contains("<AllowCopy>true</AllowCopy><DocumentId>DOC-3</DocumentId><DocumentSpaceId>42</DocumentSpaceId>", reference);
            Assert.Contains("<DomainGuid>AC-1</DomainGuid><DomainUserId>17</DomainUserId><WorkspaceId>WS-2</WorkspaceId><WorkspaceSpaceId>23</WorkspaceSpaceId>", reference);
        }

        [Fact]
        public void SigningOutEndsTheSession()
        {
            string session = SignIn();
            // The session ID travels in the sign-out URL's MJSESSIONID query parameter.
            new PublishingClient().LogOutFromSession(_urls.SignOutUrl + "?MJSESSIONID=" + session);
            Assert.False(_services.Sessions.ContainsKey(session));
        }

        [Fact]
        public void AWebConferenceStartsOnlyInASession()
        {
            WebConferenceClient client = new WebConferenceClient();
            string session = SignIn();
            // The second argument is query-style text with the session and a client ID, and both
            // come back in the conference settings.
            InitWebConferenceResponse meeting = client.InitWebConference(_urls.WebConferenceUrl, "MJSESSIONID=" + session + "&ClientId=mm9", "de-DE", null, null, false);

            Assert.Equal(EmjHTTPResponseCode.OK, meeting._returnCode);
            Assert.Equal("1.0", meeting._conferenceSettings._version);
            Assert.Equal("mm9", meeting._conferenceSettings._clientId);
            Assert.Equal(session, meeting._conferenceSettings._sessionId);
            Assert.Equal("alice", meeting._conferenceSettings._moderatorId);
            Assert.Equal(session, _services.Meetings[meeting._conferenceSettings._meetingId]);
            Assert.EndsWith("/conference/" + meeting._conferenceSettings._meetingId + "?locale=de-DE", meeting._conferenceSettings._meetingUrl);
            Assert.NotEmpty(meeting._conferenceSettings._requestId);

            // A session the host never issued gets Unauthorized, an error message and no meeting
            // ID.
            meeting = client.InitWebConference(_urls.WebConferenceUrl, "MJSESSIONID=forged", "de-DE", null, null, false);
            Assert.Equal(EmjHTTPResponseCode.Unauthorized, meeting._returnCode);
            Assert.Equal("Sign in to start a web conference.", meeting._error._errorMessage);
            Assert.Null(meeting._conferenceSettings._meetingId);

            // A null URL, a missing path and a refused connection map to three different codes:
            // ServiceUnavailable, NotFound and ExpectationFailed.
            Assert.Equal(EmjHTTPResponseCode.ServiceUnavailable, client.InitWebConference(null, "", "de-DE", null, null, false)._returnCode);
            Assert.Equal(EmjHTTPResponseCode.NotFound, client.InitWebConference(_services.BaseUrl + "missing", "", "de-DE", null, null, false)._returnCode);
            Assert.Equal(EmjHTTPResponseCode.ExpectationFailed, client.InitWebConference(Unanswered("/conference/init"), "", "de-DE", null, null, false)._returnCode);
        }
    }
}
