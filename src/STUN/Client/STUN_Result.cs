using System.Net;
using System.Net.Sockets;

namespace STUN.Client
{
    #region class STUN_Result

    /// <summary>
    /// This class represents result of STUN query.
    /// </summary>
    public class STUN_Result
    {
        private IPEndPoint m_pPublicEndPoint;
        /// <summary>
        /// The constructor always overwrites this, so OpenInternet is never observed as a default.
        /// </summary>
        private STUN_NetType m_NetType = STUN_NetType.OpenInternet;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="netType">STUN NAT type.</param>
        /// <param name="publicEndPoint">Public NAT IP end point. If STUN NAT type is <b>Blocked</b>, this value is null.</param>
        public STUN_Result(STUN_NetType netType, IPEndPoint publicEndPoint)
        {
            m_NetType = netType;
            // Stored as given. It is null for Blocked, so callers must check it before use.
            m_pPublicEndPoint = publicEndPoint;
        }

        /// <summary>
        /// Gets STUN NAT type.
        /// </summary>
        public STUN_NetType NetType
        {
            get
            {
                return m_NetType;
            }
        }

        /// <summary>
        /// Gets public NAT IP end point. If STUN NAT type is <b>Blocked</b>, this value is null.
        /// </summary>
        public IPEndPoint PublicEndPoint
        {
            get
            {
                return m_pPublicEndPoint;
            }
        }
    }

    #endregion
}
