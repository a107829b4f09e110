using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Dalmevik.VALRIVIA.Utils;
using Xunit;

namespace Tests
{
    public class EMSConnectTests
    {
        private static readonly int port = FreePort();
        /// <summary>
        /// The field is static, so one listener on one port serves every test in the class.
        /// </summary>
        private static readonly HttpListener server = EmsServer.EmsServer.Start(port);
        /// <summary>
        /// These are instance fields, so each test gets a fresh client and config, and a session id
        /// or changed port does not carry into other tests.
        /// </summary>
        private readonly EMSConnect ems = new EMSConnect();
        private readonly EMSConnectConfig config = new EMSConnectConfig { emsURL = "http://127.0.0.1/ems", emsPort = port.ToString(), emsWSVersion = "v78" };

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        [Fact]
        public void GetSendsQueryAcceptAndSession()
        {
            ems.EMSSessionId = "s1";
            // The expected echo shows emsURL, port and version joined into /ems/v78/..., the space
            // in "a b" encoded as '+', an Accept header of v12 whatever emsWSVersion is, and the
            // session sent as a JSESSIONID cookie.
            ems.Get(config, null, "/ws/entitlement", new Dictionary<string, string> { { "id", "7" }, { "name", "a b" } });
            Assert.False(ems.emsResponse.responseSuccess);
            // serverCode holds the status name rather than the number 403.
            Assert.Equal("Forbidden", ems.emsResponse.serverCode);
            Assert.Equal("<error>refused GET /ems/v78/ws/entitlement?id=7&name=a+b Accept=application/vnd.ems.v12 Cookie=JSESSIONID=s1 body=</error>", ems.emsResponse.serverMessage);
        }

        [Fact]
        public void PostToVerifyLoginHasNoVersionAndSendsForm()
        {
            ems.Post(config, "", "/verifyLogin.xml", new Dictionary<string, string> { { "userName", "admin" }, { "password", "p&w" } });
            Assert.Equal("<error>refused POST /ems/verifyLogin.xml Accept=application/vnd.ems.v12 Cookie= body=userName=admin&amp;password=p%26w</error>", ems.emsResponse.serverMessage);
        }

        [Fact]
        public void PostOfXDocumentSendsTheXml()
        {
            ems.Post(config, new XDocument(new XElement("customer", new XElement("name", "Acme"))), "/ws/customer", null);
            // \s* allows for the line break and indentation that XDocument puts between the
            // elements.
            Assert.Matches("refused POST /ems/v78/ws/customer .* body=&lt;customer&gt;\\s*&lt;name&gt;Acme&lt;/name&gt;", ems.emsResponse.serverMessage);
        }

        [Fact]
        public void PutSendsTheMessageAndDeleteSendsNone()
        {
            ems.Put(config, "<entitlement/>", "/ws/entitlement/7", null);
            Assert.Matches("refused PUT /ems/v78/ws/entitlement/7 .* body=&lt;entitlement/&gt;</error>", ems.emsResponse.serverMessage);
            // Only the start of the message is checked, since the echoed headers and the empty
            // body follow.
            ems.Delete(config, null, "/ws/entitlement/7", null);
            Assert.StartsWith("<error>refused DELETE /ems/v78/ws/entitlement/7 ", ems.emsResponse.serverMessage);
            Assert.Equal("Forbidden", ems.emsResponse.serverCode);
        }

        [Fact]
        public void UnreachableServerIsRecordedNotThrown()
        {
            // A new free port has no listener, so the connection fails; the failure should be
            // recorded in emsResponse and not thrown.
            config.emsPort = FreePort().ToString();
            ems.Get(config, null, "/ws/entitlement", null);
            Assert.False(ems.emsResponse.responseSuccess);
            Assert.NotEmpty(ems.emsResponse.serverCode);
            Assert.NotEmpty(ems.emsResponse.serverMessage);
        }
    }
}
