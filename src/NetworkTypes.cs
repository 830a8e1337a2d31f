namespace NetworkTestTool
{
    /// <summary>
    /// The kinds of test group: web service request, STUN query and TCP connect.
    /// </summary>
    public enum NetworkTypes
    {
        WebService,
        STUN,
        TCP
    }
}
