using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// checks TCP at given port
    /// </summary>
    public class TCPTestVM : BaseTestVM
    {
        int Port = 80;
        /// <summary>
        /// name becomes the display name shown in the list and report.
        /// </summary>
        public TCPTestVM(List<string> testAddresses, int port, string name) : base(testAddresses)
        {
            Port = port;
            DisplayName = name;
        }

        public override void Test(object param)
        {
            //set each test as not passed and hide the results
            Status = "Pending";
            StatusColor = System.Windows.Media.Brushes.Gray;
            TestComplete = false;
            IsVisible = false;
            //Task to test on background thread
            Task testTask = Task.Factory.StartNew(() =>
            {
                Parallel.ForEach(TestURIs, (testAddress) =>
                {

                    DateTime threadTime = DateTime.Now;
                    TimeSpan testTime = TimeSpan.Zero;



                    // Every resolved address of a host is tried; a DNS failure here is not caught
                    // and escapes the parallel loop.
                    foreach (IPAddress address in Dns.GetHostAddresses(testAddress))
                    {
                        // Only IPv4 sockets are created, so an IPv6 address fails to connect and
                        // is reported as a failure.
                        using (Socket testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                        {

                            try
                            {
                                // These timeouts apply to send and receive, not to Connect, which
                                // uses the system default.
                                testSocket.SendTimeout = 1;
                                testSocket.ReceiveTimeout = 1;

                                testSocket.Connect(address, Port);
                                testTime = DateTime.Now - threadTime;
                                Status = "Passed";
                            }
                            catch (Exception ex)
                            {
                                testTime = DateTime.Now - threadTime;
                                AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = testTime, ErrorMessage = ex.Message });
                                addErrorMessage(ex.Message);
                                IsVisible = true;
                                Status = "Failed";
                            }
                        }
                        
                    }
                });
                // Final status comes from the recorded failures, overriding the Passed/Failed set
                // per address.
                UpdateStatus();
                UpdateStatusColor();
                TestComplete = true;
            });
        }
    }
}
