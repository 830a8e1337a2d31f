namespace NetworkTestTool
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;


    /// <summary>
    /// The list of tests to run, written through data contract serialization.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public class TestListModel
    {
        [DataMember]
        public List<NetworkTestModel> TestCandidates { get; set; }
    }
}
