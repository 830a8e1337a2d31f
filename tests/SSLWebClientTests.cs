/*
 * Checks that SSLWebClient.UploadString returns the server's answer when the server certificate
 * comes from the bundled authority, and throws WebException when it comes from another one. Each
 * test starts an EchoServer on a loopback port. The server loads a certificate from the Data
 * folder beside the test binaries, accepts one TLS connection on a background task and answers
 * with the request body after an "echo: " prefix.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace NetworkTestTool.Tests
{
    /// <summary>
    /// Job 3: the web service checks post through SSLWebClient, which trusts the bundled CA.
    /// </summary>
    public class SSLWebClientTests
    {
        /// <summary>
        /// Both tests post this body, and the first test expects it back unchanged after the
        /// prefix.
        /// </summary>
        private const string Request = "<CoreRequest Id=\"0001\" ClientToken=\"\"><TimeGet /></CoreRequest >";

        [Fact]
        public void UploadStringReturnsTheAnswerOfAServerIssuedByTheBundledAuthority()
        {
            using (var server = new EchoServer("localhost.pfx"))
            {
                string answer = new SSLWebClient().UploadString(server.Address, Request);

                // Equality holds only if the server read exactly Content-Length characters of body
                // and the client read the whole reply.
                Assert.Equal("echo: " + Request, answer);
            }
        }

        [Fact]
        public void UploadStringThrowsForAServerIssuedByAnotherAuthority()
        {
            using (var server = new EchoServer("other-authority.pfx"))
            {
                // A failed certificate check aborts the handshake on the client side, and the
                // server's resulting exception is swallowed in Serve.
                Assert.Throws<WebException>(() => new SSLWebClient().UploadString(server.Address, Request));
            }
        }

        /// <summary>
        /// HTTPS server on loopback for one request: answers "echo: " and the request body.
        /// </summary>
        private sealed class EchoServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which is read back after Start to build
            /// Address.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public EchoServer(string certificateFile)
            {
                var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", certificateFile), "test");
                // Start must come before LocalEndpoint is read, because the port is only assigned
                // once listening begins.
                listener.Start();
                Address = "https://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/VPServices/CoreRequest.aspx";
                // The constructor returns at once, and the client's connect waits in the listen
                // backlog until AcceptTcpClient takes it.
                Task.Run(() => Serve(certificate));
            }

            public string Address { get; }

            private void Serve(X509Certificate2 certificate)
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var ssl = new SslStream(client.GetStream()))
                    {
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        var reader = new StreamReader(ssl, Encoding.UTF8);
                        int length = 0;
                        string line;
                        // Headers end at the first empty line, and a null from ReadLine at the end
                        // of the stream also ends the loop.
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            {
                                // Substring(15) skips the 15 characters of "Content-Length:", so
                                // "Content-Length: 62" gives 62.
                                length = int.Parse(line.Substring(15).Trim());
                            }
                        }
                        var body = new char[length];
                        // Read may return fewer characters than asked for, so it is repeated until
                        // length are in.
                        for (int read = 0; read < length;)
                        {
                            read += reader.Read(body, read, length - read);
                        }
                        byte[] answer = Encoding.UTF8.GetBytes("echo: " + new string(body));
                        // Content-Length together with Connection: close tells the client where
                        // the reply ends.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                        ssl.Write(head, 0, head.Length);
                        ssl.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception)
                {
                    // The client refused the certificate, or the test ended.
                }
            }

            public void Dispose()
            {
                // Stopping the listener makes a pending AcceptTcpClient throw, which Serve's catch
                // absorbs, so the task ends.
                listener.Stop();
            }
        }
    }
}
