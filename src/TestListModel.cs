namespace NetworkTestTool
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;


    /// <summary>
    /// Settings class that can also be written through data contract serialization.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public class TestListModel : System.Configuration.ApplicationSettingsBase
    {
        [DataMember]
        public List<NetworkTestModel> TestCandidates { get; set; }
    }
}
