// Stand-in for Patreon, a sign-in and billing service that isn't rebuilt: the OAuth authorize and
// token endpoints and the identity endpoint with memberships, as the manager calls them. Every
// membership is unpaid (0 cents) unless a test's own call sets the amount.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace SupporterServers
{
    public sealed class PatreonServer : LoopbackServer
    {
        private readonly HashSet<string> _Codes = new HashSet<string>();

        private readonly HashSet<string> _AccessTokens = new HashSet<string>();

        private readonly HashSet<string> _RefreshTokens = new HashSet<string>();

        private int _EntitledAmountCents;

        public PatreonServer(int port) : base(port)
        {
        }

        /// <summary>
        /// For tests only: what the membership is entitled to from now on.
        /// </summary>
        public void SetEntitledAmountCents(int cents)
        {
            lock (_Codes)
                _EntitledAmountCents = cents;
        }

        /// <summary>
        /// For tests only: every access token issued so far is refused from now on (401).
        /// </summary>
        public void ExpireAccessTokens()
        {
            lock (_Codes)
                _AccessTokens.Clear();
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            lock (_Codes)
            {
                switch (request.Url.AbsolutePath)
                {
                    case "/oauth2/authorize":
                        Authorize(request, response);
                        break;
                    case "/api/oauth2/token":
                        Token(request, response);
                        break;
                    case "/api/oauth2/v2/identity":
                        Identity(request, response);
                        break;
                    default:
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        break;
                }
            }
        }

        /// <summary>
        /// Signs the user in at once and sends the browser back with a fresh code.
        /// </summary>
        private void Authorize(HttpListenerRequest request, HttpListenerResponse response)
        {
            string redirectUri = request.QueryString["redirect_uri"];
            if (request.QueryString["response_type"] != "code" || string.IsNullOrEmpty(redirectUri))
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }

            response.Redirect(redirectUri + "?code=" + Issue(_Codes));
        }

        /// <summary>
        /// Trades a code or refresh token it issued, once, for fresh tokens.
        /// </summary>
        private void Token(HttpListenerRequest request, HttpListenerResponse response)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            bool redeemed = form["grant_type"] == "authorization_code" ? _Codes.Remove(form["code"] ?? string.Empty)
                : form["grant_type"] == "refresh_token" && _RefreshTokens.Remove(form["refresh_token"] ?? string.Empty);

            if (!redeemed)
            {
                Write(response, HttpStatusCode.BadRequest, new JObject { ["error"] = "invalid_grant" });
                return;
            }

            Write(response, HttpStatusCode.OK, new JObject
            {
                ["access_token"] = Issue(_AccessTokens),
                ["refresh_token"] = Issue(_RefreshTokens),
                ["token_type"] = "Bearer",
                ["expires_in"] = 2678400,
            });
        }

        private void Identity(HttpListenerRequest request, HttpListenerResponse response)
        {
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ") || !_AccessTokens.Contains(authorization.Substring("Bearer ".Length)))
            {
                Write(response, HttpStatusCode.Unauthorized, new JObject { ["errors"] = new JArray(new JObject { ["status"] = "401" }) });
                return;
            }

            Write(response, HttpStatusCode.OK, JObject.FromObject(new
            {
                data = new { id = "1", type = "user", relationships = new { memberships = new { data = new[] { new { id = "m1", type = "member" } } } } },
                included = new[] { new { id = "m1", type = "member", attributes = new { currently_entitled_amount_cents = _EntitledAmountCents } } },
            }));
        }

        private static string Issue(HashSet<string> issued)
        {
            string value = Guid.NewGuid().ToString("N");
            issued.Add(value);
            return value;
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode status, JObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.StatusCode = (int)status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
