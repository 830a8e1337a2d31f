/*
 * Implements the request test that the Core, Message, Conference and StateNotify groups share. For
 * each address it uploads a small XML request over HTTPS to a page; a subclass sets the tag names
 * and page name in its constructor. Addresses run in parallel on a background task. Any exception
 * is recorded as a failure, and a call that returns counts as a pass with nothing recorded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace NetworkTestTool.ViewModel
{
    public class BaseCoreTestVM : BaseTestVM
    {
        /// <summary>
        /// Empty by default; each subclass sets these three in its constructor, because Test reads
        /// them when it builds the request.
        /// </summary>
        protected string XMLStartTag = "";
        protected string XMLBodyTag = "";
        protected string ASPPage = "";

        public BaseCoreTestVM(List<string> testAddresses) : base(testAddresses) { }
        public override void Test(object param)
        {
            Status = "Pending";
            StatusColor = System.Windows.Media.Brushes.Gray;
            TestComplete = false;
            IsVisible = false;
            // The run happens off the UI thread, so Test returns at once and the window stays
            // responsive.
            Task.Factory.StartNew(() => {
                ClearTestResult();
                Parallel.ForEach(TestURIs, (testAddress) =>
                {

                    DateTime threadTime = DateTime.Now;
                    TimeSpan testTime = TimeSpan.Zero;
                    try
                    {
                        SSLWebClient wc = new SSLWebClient();
                        StringBuilder data = new StringBuilder();
                        // For CoreTestVM the body becomes <CoreRequest Id="0001"
                        // ClientToken=""><TimeGet /></CoreRequest >.
                        data.Append($"<{XMLStartTag} Id=\"0001\" ClientToken=\"\">");
                        data.Append($"<{XMLBodyTag} />");
                        data.Append($"</{XMLStartTag} >");

                        wc.UploadString($"https://{testAddress}/VPServices/{ASPPage}", data.ToString());
                        testTime = DateTime.Now - threadTime;
                    }
                    catch (Exception ex)
                    {
                        testTime = DateTime.Now - threadTime;
                        // The failure entry keeps the host as given, and the error-list line adds
                        // the address after the message.
                        AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = testTime, ErrorMessage = ex.Message });
                        addErrorMessage(ex.Message + " Address: " + testAddress);
                        IsVisible = true;
                        Status = "Failed";
                    }

                });
                // Runs after Parallel.ForEach has returned, so every AddTestResult is already
                // queued ahead of these updates.
                UpdateStatus();
                UpdateStatusColor();
                TestComplete = true;
            });
        }
    }

    /// <summary>
    /// Trys to connect to core server
    /// </summary>
    public class CoreTestVM : BaseCoreTestVM
    {
        /// <summary>
        /// Sets the Core tag names, page and display name; Test reads them later.
        /// </summary>
        public CoreTestVM(List<string> testAddresses) : base(testAddresses)
        {
            this.XMLStartTag = "CoreRequest";
            this.XMLBodyTag = "TimeGet";
            this.ASPPage = "CoreRequest.aspx";
            DisplayName = "Core";
        }
    }

    
   
}
