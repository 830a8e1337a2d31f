/*
 * Checks that a TestListModel holding one NetworkTestModel survives a write and read through
 * DataContractSerializer, comparing the candidate's first address and its NetworkTypes value
 * afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace NetworkTestTool.Tests
{
    /// <summary>
    /// The test list is written and read back through data contract serialization.
    /// </summary>
    public class TestListModelTests
    {
        [Fact]
        public void TestListRoundTripsThroughDataContractSerializer()
        {
            var list = new TestListModel
            {
                TestCandidates = new List<NetworkTestModel>
                {
                    new NetworkTestModel { Name = "SIP Registrar", NetworkType = NetworkTypes.TCP, Addresses = new List<string> { "sip.videophone.example" } }
                }
            };
            var serializer = new DataContractSerializer(typeof(TestListModel));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, list);
                // WriteObject leaves the stream at its end, so without rewinding ReadObject would
                // find no data.
                stream.Position = 0;
                var read = (TestListModel)serializer.ReadObject(stream);

                Assert.Equal("sip.videophone.example", read.TestCandidates[0].Addresses[0]);
                // The enum is compared as well, because it has to be written and read back by name
                // to come back equal.
                Assert.Equal(NetworkTypes.TCP, read.TestCandidates[0].NetworkType);
            }
        }
    }
}
