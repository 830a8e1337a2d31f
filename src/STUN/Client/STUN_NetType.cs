namespace STUN.Client
{
    #region enum STUN_NetType

    /// <summary>
    /// Specifies the network types that the NAT discovery of RFC 3489 (section 10.1) can decide.
    /// </summary>
    public enum STUN_NetType
    {
        /// <summary>
        /// The server did not answer test I: UDP is blocked.
        /// </summary>
        UDP_Blocked,

        /// <summary>
        /// No NAT, and answers from another address get through.
        /// </summary>
        OpenInternet,

        /// <summary>
        /// No NAT, but a firewall lets through only answers from the address that was sent to.
        /// </summary>
        SymmetricUDP_Firewall,

        /// <summary>
        /// NAT that lets any host send to the mapped end point.
        /// </summary>
        FullCone,

        /// <summary>
        /// NAT that lets through only hosts (any port) that were sent to.
        /// </summary>
        RestrictedCone,

        /// <summary>
        /// NAT that lets through only host and port pairs that were sent to.
        /// </summary>
        PortRestrictedCone,

        /// <summary>
        /// NAT that maps each destination to another public end point.
        /// </summary>
        Symmetric
    }

    #endregion
}
