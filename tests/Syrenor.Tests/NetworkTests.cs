/*
 * Tests that download from a throwaway HttpListener on a free loopback port, and that start the
 * remoting TCP server. Serve answers on a background task until its listener stops, so each
 * download test stops the server in finally. The download tests check that text survives reads
 * whose boundaries can split multi-byte characters, that both Download overloads throw IOException
 * on a redirect to another host name, and that Shift JIS text is written out as UTF-8. The last
 * test creates a client channel before starting the server and checks that the port still accepts
 * connections.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Syrenor.Helpers;
using Syrenor.Remoting;
using Xunit;

namespace Syrenor.Tests
{
    /// <summary>
    /// Downloads from a local HTTP server, and the remoting server beside a client in one process.
    /// </summary>
    public class NetworkTests
    {
        private static int FreePort()
        {
            // Port 0 makes the system pick a free port, and the listener is stopped at once so the
            // caller can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Answers each request: /away redirects to the same server under 127.0.0.1, any other
        /// path gets the body.
        /// </summary>
        private static HttpListener Serve(int port, byte[] body, string contentType)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is stopped, which ends the loop and the
                    // task.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    if (context.Request.Url.AbsolutePath == "/away")
                    {
                        context.Response.Redirect(string.Format("http://127.0.0.1:{0}/page", port));
                    }
                    else
                    {
                        context.Response.ContentType = contentType;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void DownloadKeepsCharactersAcrossReadsAndRefusesOffSiteRedirects()
        {
            // The UTF-8 body is 1029 bytes: 20 for the ten leading é, a at offsets 20 to 1022,
            // then the last é on bytes 1023 and 1024, so a 1024-byte read would split it.
            string text = new string('é', 10) + new string('a', 1003) + "é end";
            int port = FreePort();
            HttpListener server = Serve(port, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
            try
            {
                Assert.Equal(text, WebHelper.Download(string.Format("http://localhost:{0}/page", port)));
                // Both Download overloads refuse the redirect.
                Assert.Throws<IOException>(() => WebHelper.Download(string.Format("http://localhost:{0}/away", port)));
                Assert.Throws<IOException>(() => WebHelper.Download(string.Format("http://localhost:{0}/away", port), new MemoryStream()));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void DownloadToAStreamConvertsCharactersSplitBetweenReadsToUtf8()
        {
            // The single leading ASCII byte puts every two-byte Shift JIS character at an odd
            // offset, so read boundaries of even size fall inside a character.
            string text = "a" + string.Concat(System.Linq.Enumerable.Repeat("これは日本語の文章です。", 60));
            int port = FreePort();
            // The content type names no charset, so the body has to be decoded without a charset
            // from the header.
            HttpListener server = Serve(port, Encoding.GetEncoding("shift_jis").GetBytes(text), "text/plain");
            try
            {
                MemoryStream output = new MemoryStream();
                WebHelper.Download(string.Format("http://localhost:{0}/page", port), output);
                Assert.Equal(text, Encoding.UTF8.GetString(output.ToArray()));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TcpServerListensOnItsPortWhenAClientChannelCameFirst()
        {
            int port = FreePort();
            // The client is built only for the channel it sets up before the server starts, and
            // the object itself is discarded.
            new TcpClientPro<MarshalByRefObject>("localhost", port, "service", false);

            TcpServer.Start(port, false);
            try
            {
                using (TcpClient probe = new TcpClient())
                {
                    // A successful connect shows that a listener is bound to the port even though
                    // the client channel came first.
                    probe.Connect("localhost", port);
                    Assert.True(probe.Connected);
                }
            }
            finally
            {
                TcpServer.Stop();
            }
        }
    }
}
