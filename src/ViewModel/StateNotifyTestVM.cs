using System.Collections.Generic;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// check looks to see if connected to state notify services
    /// </summary>
    public class StateNotifyTestVM : BaseCoreTestVM
    {
        /// <summary>
        /// Posts a VersionGet request to the state notify service page.
        /// </summary>
        public StateNotifyTestVM(List<string> testAddresses) : base(testAddresses)
        {

            XMLStartTag = "StateNotifyRequest";
            XMLBodyTag = "VersionGet";
            ASPPage = "StateNotifyRequest.aspx";

            DisplayName = "StateNotify";
        }
    }
}
