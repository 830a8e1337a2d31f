using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace STUN.Client
{
    #region class STUN_Client

    /// <summary>
    /// Classic STUN (RFC 3489) client: finds the NAT type and the public end point of a UDP socket.
    /// </summary>
    public class STUN_Client
    {
        private const int BindingRequest = 0x0001;
        private const int BindingResponse = 0x0101;
        private const int MappedAddress = 0x0001;
        private const int ChangeRequest = 0x0003;
        private const int ChangedAddress = 0x0005;
        /// <summary>
        /// Milliseconds waited after each send of one request, about 3 seconds in all per test.
        /// </summary>
        private static readonly int[] m_pRetransmitWaits = { 100, 200, 400, 800, 1600 };

        /// <summary>
        /// Runs the NAT discovery of RFC 3489 section 10.1 from the given socket.
        /// </summary>
        /// <param name="host">STUN server name or IP address.</param>
        /// <param name="port">STUN server port.</param>
        /// <param name="socket">Bound UDP socket; its own timeouts are not relied on.</param>
        /// <returns>The network type, and the public end point unless UDP is blocked.</returns>
        public static STUN_Result Query(string host, int port, Socket socket)
        {
            IPEndPoint server = new IPEndPoint(Dns.GetHostAddresses(host).First(a => a.AddressFamily == socket.AddressFamily), port);

            // Test I: a plain binding request.
            byte[] response = DoTest(socket, server, false, false);
            if (response == null)
            {
                return new STUN_Result(STUN_NetType.UDP_Blocked, null);
            }
            IPEndPoint publicEndPoint = GetAddress(response, MappedAddress);
            IPEndPoint changedEndPoint = GetAddress(response, ChangedAddress);

            // Test II: the answer is to come from the server's other address and port.
            bool testII = DoTest(socket, server, true, true) != null;
            if (IsLocal(publicEndPoint, socket))
            {
                return new STUN_Result(testII ? STUN_NetType.OpenInternet : STUN_NetType.SymmetricUDP_Firewall, publicEndPoint);
            }
            if (testII)
            {
                return new STUN_Result(STUN_NetType.FullCone, publicEndPoint);
            }

            // Test I again, to the changed address: another mapping means a symmetric NAT. A server
            // that names no changed address, or does not answer there, leaves the mapping uncompared.
            response = changedEndPoint == null ? null : DoTest(socket, changedEndPoint, false, false);
            if (response != null && !publicEndPoint.Equals(GetAddress(response, MappedAddress)))
            {
                return new STUN_Result(STUN_NetType.Symmetric, publicEndPoint);
            }

            // Test III: the answer is to come from the same address but the other port.
            return new STUN_Result(DoTest(socket, server, false, true) != null ? STUN_NetType.RestrictedCone : STUN_NetType.PortRestrictedCone, publicEndPoint);
        }

        /// <summary>
        /// Sends a binding request, again after each wait, and returns the binding response with the
        /// same transaction id, or null when none came.
        /// </summary>
        private static byte[] DoTest(Socket socket, IPEndPoint server, bool changeIP, bool changePort)
        {
            bool change = changeIP || changePort;
            byte[] request = new byte[change ? 28 : 20];
            request[1] = BindingRequest;
            Array.Copy(Guid.NewGuid().ToByteArray(), 0, request, 4, 16);
            if (change)
            {
                // One CHANGE-REQUEST attribute of 4 bytes; its flags are in the last byte.
                request[3] = 8;
                request[21] = ChangeRequest;
                request[23] = 4;
                request[27] = (byte)((changeIP ? 4 : 0) | (changePort ? 2 : 0));
            }

            byte[] buffer = new byte[1024];
            foreach (int wait in m_pRetransmitWaits)
            {
                socket.SendTo(request, server);
                DateTime deadline = DateTime.Now.AddMilliseconds(wait);
                TimeSpan left;
                while ((left = deadline - DateTime.Now) > TimeSpan.Zero)
                {
                    if (!socket.Poll((int)left.TotalMilliseconds * 1000 + 1, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    int count;
                    try
                    {
                        count = socket.ReceiveFrom(buffer, ref remote);
                    }
                    catch (SocketException)
                    {
                        // Windows reports an ICMP port unreachable here; it is no answer.
                        continue;
                    }
                    if (count >= 20 && (buffer[0] << 8 | buffer[1]) == BindingResponse && buffer.Skip(4).Take(16).SequenceEqual(request.Skip(4).Take(16)))
                    {
                        return buffer.Take(count).ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a MAPPED-ADDRESS or CHANGED-ADDRESS attribute, or returns null when there is none.
        /// </summary>
        private static IPEndPoint GetAddress(byte[] message, int attribute)
        {
            int offset = 20;
            while (offset + 12 <= message.Length)
            {
                int type = message[offset] << 8 | message[offset + 1];
                int length = message[offset + 2] << 8 | message[offset + 3];
                if (type == attribute && length >= 8)
                {
                    // Byte 4 is unused and byte 5 the family (IPv4), then the port and the address.
                    int port = message[offset + 6] << 8 | message[offset + 7];
                    return new IPEndPoint(new IPAddress(message.Skip(offset + 8).Take(4).ToArray()), port);
                }
                offset += 4 + length;
            }
            return null;
        }

        /// <summary>
        /// Whether the mapped end point is the socket's own, so that no NAT stands between.
        /// </summary>
        private static bool IsLocal(IPEndPoint mapped, Socket socket)
        {
            IPEndPoint local = (IPEndPoint)socket.LocalEndPoint;
            if (mapped.Port != local.Port)
            {
                return false;
            }
            if (!local.Address.Equals(IPAddress.Any))
            {
                return mapped.Address.Equals(local.Address);
            }
            // Bound to any address: the mapped one must be on one of this machine's interfaces.
            return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(u => u.Address.Equals(mapped.Address));
        }
    }

    #endregion
}
