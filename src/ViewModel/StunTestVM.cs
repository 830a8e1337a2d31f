/*
 * Tests UDP reachability of the TURN addresses found by MainResultsVM. It runs a STUN query to
 * port 3478 on each address, in parallel on a background task. Each query goes out through its own
 * UDP socket bound to any free local port. An answer classed as UDP blocked, or any exception, is
 * recorded as a failure; any other answer records nothing. It follows the same reset, clear,
 * record and status sequence as the other BaseTestVM groups.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NetworkTestTool.ViewModel
{
    /// <summary>
    /// checks stun on port 3478
    /// </summary>
    public class StunTestVM : BaseTestVM
    {
        public StunTestVM(List<string> testAddresses) : base(testAddresses)
        {
            DisplayName = "Turn";
        }

        public override void Test(object param)
        {
            Status = "Pending";
            StatusColor = System.Windows.Media.Brushes.Gray;
            TestComplete = false;
            IsVisible = false;
            Task.Factory.StartNew(() =>
            {
                ClearTestResult();
                Parallel.ForEach(TestURIs, (testAddress) =>
                {
                    DateTime threadTime = DateTime.Now;
                    TimeSpan testTime = TimeSpan.Zero;
                    try
                    {
                        // An IPv4 UDP socket per address; the using block closes it after the
                        // query.
                        using (Socket testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            try
                            {
                                testSocket.SendTimeout = 1;
                                testSocket.ReceiveTimeout = 1;

                                // Port 0 lets the system pick a free local port.
                                testSocket.Bind(new IPEndPoint(IPAddress.Any, 0));

                                STUN.Client.STUN_Result result = STUN.Client.STUN_Client.Query(testAddress, 3478, testSocket);
                                testTime = DateTime.Now - threadTime;
                                // Only the blocked classification counts as a failure; every other
                                // network type passes.
                                if (result.NetType == STUN.Client.STUN_NetType.UDP_Blocked)
                                {
                                    AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = testTime, ErrorMessage = "STUN Blocked/Dropped: " });
                                    addErrorMessage("STUN Blocked/Dropped: " + testAddress);
                                    IsVisible = true;
                                }
                                else
                                {
                                    Status = "Pending";
                                }
                            }
                            catch (Exception ex)
                            {
                                
                                // Log Test Results
                                AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = testTime, ErrorMessage = ex.Message });
                                // Failures caught here and below keep the address in the result
                                // entry, but the error-list line holds only the message.
                                addErrorMessage(ex.Message);
                                IsVisible = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log Test Results
                        AddTestResult(new NetworkResultsVM { Address = testAddress, IsAvailable = false, ProcessTime = testTime, ErrorMessage = ex.Message });
                        addErrorMessage(ex.Message);
                        IsVisible = true;
                    }

                });
                // Runs after every address has finished, so all queued adds come before these
                // updates.
                UpdateStatus();
                UpdateStatusColor();
                TestComplete = true;
            });
           
        }
    }
}
