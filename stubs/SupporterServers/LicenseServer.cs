// Stand-in for the Ko-fi licence server, whose address and answers aren't known: it refuses
// every request with 403, so no e-mail or code is ever confirmed through it.
using System.Net;

namespace SupporterServers
{
    public sealed class LicenseServer : LoopbackServer
    {
        public LicenseServer(int port) : base(port)
        {
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            response.StatusCode = (int)HttpStatusCode.Forbidden;
        }
    }
}
