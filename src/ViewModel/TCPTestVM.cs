/*
 * Tests TCP reachability of each host on one port that is given at construction, such as 80 or
 * 50060. Hosts run in parallel on a background task. Each host is resolved with DNS, and a
 * connection is tried to each address it resolves to, one after another. A failed lookup or a
 * failed connection is recorded as a failure under the host name. One host can therefore add
 * several entries, one per unreachable address, while successful connections record nothing.
 */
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
        /// <summary>
        /// Replaced by the port passed to the constructor.
        /// </summary>
        int Port = 80;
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
            Task.Factory.StartNew(() =>
            {
                ClearTestResult();
                Parallel.ForEach(TestURIs, (testAddress) =>
                {

                    DateTime threadTime = DateTime.Now;
                    TimeSpan testTime = TimeSpan.Zero;
                    IPAddress[] addresses;
                    try
                    {
                        // An IP address literal resolves to itself without a lookup.
                        addresses = Dns.GetHostAddresses(testAddress);
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is recorded as a failure of that address.
                        AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = DateTime.Now - threadTime, ErrorMessage = ex.Message });
                        addErrorMessage(ex.Message);
                        IsVisible = true;
                        Status = "Failed";
                        // Leaves only this host's delegate; the other hosts keep running.
                        return;
                    }

                    // Every resolved address of a host is tried.
                    foreach (IPAddress address in addresses)
                    {
                        // The socket is made in the address's own family, IPv4 or IPv6.
                        using (Socket testSocket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                        {

                            try
                            {
                                testSocket.SendTimeout = 1;
                                testSocket.ReceiveTimeout = 1;

                                // Connect blocks until it succeeds or throws; the socket is closed
                                // at the end of the using block without sending data.
                                testSocket.Connect(address, Port);
                                testTime = DateTime.Now - threadTime;
                                // Status is written from several threads; the final value comes
                                // from UpdateStatus after all hosts finish.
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
                // Queued after every add from the loop, so the status reflects the whole run.
                UpdateStatus();
                UpdateStatusColor();
                TestComplete = true;
            });
        }
    }
}
