/*
 * Reads the service addresses from the configuration document and then uses them in order: sign-in
 * for a session, publishing of the map file and of a workspace document, a web conference started
 * with that session, a notification naming the published map's ID, sign-out, and a second
 * conference attempt with the ended session. Each step prints its status, and no step's result
 * stops the next one.
 */
using System;
using System.IO;
using Elnerex.Web.Utilities;

namespace WebUtilitiesExample
{
    /// <summary>
    /// Calls the web clients as MindManager does, against the services at the configuration
    /// address given: configuration, sign-in, publishing, a web conference, a notification and
    /// sign-out.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly four arguments are required; any other count prints usage and exits with
            // code 2.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: WebUtilitiesExample <configuration address> <map file> <user name> <password>");
                return 2;
            }
            string user = args[2];
            string password = args[3];

            SmjBaseUrls urls = new ConfigurationClient().GetBaseUrls(args[0]);
            Console.WriteLine("Configuration: succeeded {0}", urls.Succeeded);
            Console.WriteLine("  transformation services {0} (key {1})", urls.TransformationServicesUrl, urls.TransformationServicesKey);
            Console.WriteLine("  published maps {0}, publishing {1}", urls.PublishedMapsUrl, urls.PublishingUrl);
            Console.WriteLine("  web conference {0}, e-mail notification {1}, sign-out {2}", urls.WebConferenceUrl, urls.EmailNotificationHandlerUrl, urls.SignOutUrl);

            PublishingClient publishing = new PublishingClient();
            // The session ID returned here is used again in the conference form and in the
            // sign-out query.
            GetMjSessionidResponse session = publishing.GetMJSessionID(urls.PublishedMapsUrl, user, password);
            Console.WriteLine("Sign-in: {0}, session {1}", session.StatusCode, session.MJSessionID);

            // The whole map file is read as text and posted under its file name only.
            PublishResponse map = publishing.PublishDocument(Path.GetFileName(args[1]), File.ReadAllText(args[1]), urls.PublishingUrl, user, password, true, null, null, false);
            Console.WriteLine("Map published: {0}, ID {1}", map.StatusCode, map.PublishedID);

            PublishResponse workspace = publishing.PublishDenaliDocument("{6F1A2B3C-0000-4000-8000-000000000001}", 17, "{6F1A2B3C-0000-4000-8000-000000000002}", 23,
                "{6F1A2B3C-0000-4000-8000-000000000003}", 42, urls.PublishingUrl, user, password, false, null, null, false);
            Console.WriteLine("Workspace document published: {0}, ID {1}", workspace.StatusCode, workspace.PublishedID);

            WebConferenceClient conference = new WebConferenceClient();
            string form = "MJSESSIONID=" + session.MJSessionID + "&ClientId=example";
            InitWebConferenceResponse meeting = conference.InitWebConference(urls.WebConferenceUrl, form, "en-US", null, null, false);
            Console.WriteLine("Web conference: {0}, meeting {1} at {2}, moderator {3}", meeting._returnCode,
                meeting._conferenceSettings._meetingId, meeting._conferenceSettings._meetingUrl, meeting._conferenceSettings._moderatorId);

            HTTPRequest notification = new HTTPRequest();
            notification.SetURL(urls.EmailNotificationHandlerUrl);
            // "%40" is the URL-encoded "@", and the published map's ID goes into the same form.
            notification.SetPostData("to=team%40example.org&map=" + map.PublishedID);
            Console.WriteLine("Notification: {0}", notification.MakeRequest(false, null, null));

            // The session to end is passed as the MJSESSIONID query parameter on the sign-out
            // address.
            publishing.LogOutFromSession(urls.SignOutUrl + "?MJSESSIONID=" + session.MJSessionID);
            // The same form is sent again after sign-out, so this answer shows how the service
            // treats an ended session, and its error message is printed.
            meeting = conference.InitWebConference(urls.WebConferenceUrl, form, "en-US", null, null, false);
            Console.WriteLine("Signed out; a web conference now: {0}, {1}", meeting._returnCode, meeting._error._errorMessage);
            // The exit code is 0 whatever statuses the services returned.
            return 0;
        }
    }
}
