using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using STUN.Client;
using Xunit;

namespace NetworkTestTool.Tests
{
    /// <summary>
    /// Job 4: the relay check queries STUN on UDP 3478. Needs stund on 127.0.0.1, with 127.0.0.2
    /// as its second address (.ci/run starts it).
    /// </summary>
    public class STUN_ClientTests
    {
        /// <summary>
        /// Set up as StunTestVM sets up its socket.
        /// </summary>
        private static Socket NewTestSocket()
        {
            var testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // These 1 ms timeouts do not matter, because DoTest polls with its own waits before
            // each receive.
            testSocket.SendTimeout = 1;
            testSocket.ReceiveTimeout = 1;
            testSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
            return testSocket;
        }

        /// <summary>
        /// Binds a socket to port 0 and returns the port it got. Disposing the socket leaves
        /// nothing listening there.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)probe.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void QueryToAServerFindsTheSocketsOwnEndPoint()
        {
            using (Socket testSocket = NewTestSocket())
            {
                STUN_Result result = STUN_Client.Query("127.0.0.1", 3478, testSocket);

                // OpenInternet needs test II to be answered from the changed address and the
                // mapped end point to be the socket's own.
                Assert.Equal(STUN_NetType.OpenInternet, result.NetType);
                Assert.Equal(((IPEndPoint)testSocket.LocalEndPoint).Port, result.PublicEndPoint.Port);
            }
        }

        [Fact]
        public void QueryWithNoServerIsUdpBlocked()
        {
            using (Socket testSocket = NewTestSocket())
            {
                // Any ICMP unreachable error on receive is skipped by DoTest, so Query returns
                // UDP_Blocked after the five waits, about 3.1 s.
                STUN_Result result = STUN_Client.Query("127.0.0.1", FreeUdpPort(), testSocket);

                Assert.Equal(STUN_NetType.UDP_Blocked, result.NetType);
                Assert.Null(result.PublicEndPoint);
            }
        }

        [Fact]
        public void AnswersWithAnotherTransactionIdAreIgnored()
        {
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (Socket testSocket = NewTestSocket())
            {
                // Receive throws once the server is disposed at the end of the using block, and
                // that ends this loop.
                Task.Run(() =>
                {
                    // Answers each request with a binding response to a changed transaction id.
                    while (true)
                    {
                        IPEndPoint client = null;
                        byte[] request = server.Receive(ref client);
                        // Binding response type 0x0101, then a message length of 12 for one
                        // MAPPED-ADDRESS attribute, which makes a 32-byte message.
                        byte[] response = { 0x01, 0x01, 0, 12 };
                        System.Array.Resize(ref response, 32);
                        System.Array.Copy(request, 4, response, 4, 16);
                        // Inverting byte 19, the last byte of the id, is the only difference from
                        // a valid answer, so only DoTest's id comparison rejects it.
                        response[19] ^= 0xFF;
                        // MAPPED-ADDRESS, the client's own end point.
                        response[21] = 1; response[23] = 8; response[25] = 1;
                        response[26] = (byte)(client.Port >> 8); response[27] = (byte)client.Port;
                        client.Address.GetAddressBytes().CopyTo(response, 28);
                        server.Send(response, response.Length, client);
                    }
                });

                STUN_Result result = STUN_Client.Query("127.0.0.1", ((IPEndPoint)server.Client.LocalEndPoint).Port, testSocket);

                Assert.Equal(STUN_NetType.UDP_Blocked, result.NetType);
            }
        }
    }
}
