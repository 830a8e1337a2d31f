/*
 * Configures the shared XML request test for the message page, sending a VersionGet body and
 * showing under the name Message.
 */
using System.Collections.Generic;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// checks for connectivity with message server
    /// </summary>
    public class MessageTestVM : BaseCoreTestVM
    {
        public MessageTestVM(List<string> testAddresses) : base(testAddresses)
        {
            this.XMLStartTag = "MessageRequest";
            this.XMLBodyTag = "VersionGet";
            this.ASPPage = "MessageRequest.aspx";
            DisplayName = "Message";
        }
    }
    
}
