/*
 * Configures the shared XML request test for the conference page, sending a VersionGet body and
 * showing under the name Conference.
 */
using System.Collections.Generic;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// trys to connect to conference server
    /// </summary>
    public class ConferenceTestVM : BaseCoreTestVM
    {
        public ConferenceTestVM(List<string> testAddresses) : base(testAddresses)
        {
            XMLStartTag = "ConferenceRequest";
            XMLBodyTag = "VersionGet";
            ASPPage = "ConferenceRequest.aspx";
            this.DisplayName = "Conference";
        }
    }
    
}
