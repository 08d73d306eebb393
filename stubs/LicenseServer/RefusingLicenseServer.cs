// Stand-in for the licence server that LicenseHandler (006) calls. It grants nothing: every
// request is answered with a refusal in the CommunicationDTO JSON form that LicenseHandler reads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace LicenseServer
{
    /// <summary>
    /// Listens on 127.0.0.1 at the given port and refuses every request. The known routes get 403
    /// and the reason for the refusal, anything else 404.
    /// </summary>
    public sealed class RefusingLicenseServer : IDisposable
    {
        private static readonly Dictionary<string, string> _reasons = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"activationcodes/activate", "Activation refused: this server issues no licences."},
            {"activationcodes/license", "No licence is held for this activation code."},
            {"orders/create", "Orders are not accepted."},
            {"users/register", "Registration is not accepted."},
            {"users/requestpass", "No password can be sent."},
            {"users/authenticate", "Login refused."},
            {"users/salt", "Unknown user."}
        };

        private readonly HttpListener _listener = new HttpListener();

        public RefusingLicenseServer(int port)
        {
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
        }

        /// <summary>Gets the address the server listens on</summary>
        public string Address { get; private set; }

        public void Start()
        {
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (ObjectDisposedException)
            {
                return; // stopped
            }
            catch (HttpListenerException)
            {
                return; // stopped
            }

            Answer(context);
        }

        private static void Answer(HttpListenerContext context)
        {
            string route = context.Request.Url.AbsolutePath.Trim('/');
            string reason;
            int status = _reasons.TryGetValue(route, out reason) ? 403 : 404;
            var answer = new Dictionary<string, object>
            {
                {"Identifier", null},
                {"ContentType", null},
                {"Content", null},
                {"HttpStatusCode", status},
                {"Error", new Dictionary<string, object> {{"Identifier", route}, {"Message", reason ?? "Unknown request: " + route}}}
            };
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, route, status);

            byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
