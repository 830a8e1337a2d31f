/*
 * Drives one results session: it builds the test groups, runs them together with a 45-second limit
 * between runs, announces when none failed, and writes a text report into an XML history file. The
 * constructor starts BeginTest on the thread pool. BeginTest adds the HTTPS groups, waits for a
 * DNS scan of TURN servers, adds the STUN and TCP groups, then runs the first round on the UI
 * thread. Report reads each group's failure flag, status and error list. saveReport then appends
 * the result to TestHistory.xml in the working directory, which TestViewerVM later reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace NetworkTestTool.ViewModel
{
    public class MainResultsVM : ViewModelBase
    {
        /// <summary>
        /// Bound list of groups. It changes only through the dispatcher, because BeginTest runs on
        /// a worker thread.
        /// </summary>
        public ObservableCollection<BaseTestVM> Tests { get; set; } = new ObservableCollection<BaseTestVM>();
        private List<string> coreNames = new List<string> { "CORE1.SERVICES.EXAMPLE", "CORE2.SERVICES.EXAMPLE" };
        private List<string> messageNames = new List<string> { "MESSAGE1.SERVICES.EXAMPLE", "MESSAGE2.SERVICES.EXAMPLE" };
        private List<string> statenotifyNames = new List<string> { "STATENOTIFY1.SERVICES.EXAMPLE", "STATENOTIFY2.SERVICES.EXAMPLE" };
        private List<string> conferenceNames = new List<string> { "CONFERENCE1.SERVICES.EXAMPLE", "CONFERENCE2.SERVICES.EXAMPLE" };
        private List<string> photoNames = new List<string> { "ioc.videophone.example", "ioc2.videophone.example" };
        /// <summary>
        /// A mix of host names and raw IPv4 addresses; TCPTestVM resolves each one, and an address
        /// literal resolves to itself.
        /// </summary>
        private List<string> usmNames = new List<string> { "s.registrar.example", "p.registrar.example", "203.0.113.61", "203.0.113.71", "203.0.113.21", "203.0.113.41", "203.0.113.62", "203.0.113.72", "203.0.113.22", "203.0.113.42" };
        private List<string> updateNames = new List<string> { "update.videophone.example" } ;
        private List<string> signMailNames = new List<string> { "message.services.example" } ;
        private List<string> screenSavers = new List<string> { "download.relay.example" } ;
        /// <summary>
        /// Filled by GetCoTURNServers with addresses as text. The set keeps each address once
        /// across repeated lookups.
        /// </summary>
        private HashSet<string> turnServers = new HashSet<string>();
        /// <summary>
        /// Rebuilt by each Report call.
        /// </summary>
        private List<string> failedResults = new List<string>();
        /// <summary>
        /// Time of the last accepted run. The constructor sets it to now, so the first run relies
        /// on firstRun to pass the 45-second check.
        /// </summary>
        private DateTime LastTest = DateTime.MinValue;
        private Boolean firstRun = true;
        public MainResultsVM()
        {
            LastTest = DateTime.Now;
            TestCommand = new RelayCommand(Test);
            ReportCommand = new RelayCommand(Report);
            // Not awaited: the window is usable while the groups are still being added.
            Task.Run(BeginTest);
        }


        public ICommand TestCommand { get; set; }
        public ICommand ReportCommand { get; set; }
        

        public void GetCoTURNServers()
        {
            try 
            {
                // Ten lookups 1.5 seconds apart, about 15 seconds in all, gather addresses that
                // differ between answers. Any exception ends the loop, keeps what was found so
                // far, and shows the DNS message.
                for(int i =0; i < 10; i++)
                {
                    List<IPAddress> results = Dns.GetHostEntry("m-coturn.cloud.example").AddressList.ToList();
                    Thread.Sleep(1500);
                    // Takes addresses from the end of the list until the list is empty.
                    while (results.Count() > 0)
                    {
                        if (!turnServers.Contains(results[results.Count() - 1].ToString()))
                        {
                            turnServers.Add(results[results.Count() - 1].ToString());
                        }
                        results.RemoveAt(results.Count() - 1);
                    }
                }

            }
            catch {
                MessageBox.Show("DNS Issue Detected", "Error");
            }
        }
        public void BeginTest()
        {
            // The DNS scan runs while the first four groups are added. The wait below holds back
            // only the STUN group, which needs the scan's results.
            Task GetTURNTask = Task.Run(GetCoTURNServers);
            // Invoke blocks until the UI thread has added the group, so groups appear in this
            // order.
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new CoreTestVM(coreNames)); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new MessageTestVM(messageNames)); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new ConferenceTestVM(conferenceNames)); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new StateNotifyTestVM(statenotifyNames)); }));

            GetTURNTask.Wait();
            // ToList makes a new list from the set as it stands after the scan. If no addresses
            // were found, this group has nothing to test and ends as Passed.
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add(new StunTestVM(turnServers.ToList())); }));
            // Each TCP group takes a host list, a port and a display name.
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new TCPTestVM(usmNames, 50060, "SIP Registrar")); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new TCPTestVM(updateNames, 80, "Firmware Update")); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new TCPTestVM(signMailNames, 80, "SignMail")); }));
            Application.Current.Dispatcher.Invoke(new Action(()=> { Tests.Add( new TCPTestVM(screenSavers, 80, "ScreenSavers")); }));
            // Starts the first round through the same command the view uses, on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(()=> { TestCommand.Execute(null); }));


        }

        public void Test(object param)
        {
            // Runs when the last accepted run is more than 45 seconds old or no run has happened
            // yet. For example, a call 30 seconds after a run is refused, and one at 50 seconds
            // starts.
            if (LastTest < (DateTime.Now - TimeSpan.FromSeconds(45)) || firstRun)
            {
                foreach (BaseTestVM test in Tests)
                {

                    // A group still running from an earlier round is left alone rather than
                    // restarted.
                    if (test.TestComplete)
                    { test.Test(param); }
                }
                // The pass check runs on its own task, so this call returns at once.
                new Task(testsPassed).Start();

                // Set only when a run starts; a refused call does not move it.
                LastTest = DateTime.Now;
                firstRun = false;

            }
            else
            {
                MessageBox.Show("You can only perform a test once every 45 seconds.");
            }
        }

        /// <summary>
        /// Waits for every group to finish, then congratulates the user if no group showed a
        /// failure.
        /// </summary>
        private void testsPassed()
        {
            bool allPassed = true;
            // Gives the groups two seconds to start before any flag is read.
            System.Threading.Thread.Sleep(2000);
            foreach (BaseTestVM test in Tests)
            {
                if (test.TestComplete)
                {
                    // IsVisible set means the group recorded a failure during its run.
                    if (test.IsVisible)
                    {
                        allPassed = false;
                    }
                }
                else
                {
                    // Each retry sleeps another two seconds and scans every group again, so the
                    // message can appear only once all groups have finished.
                    testsPassed();
                    return;
                }

            }
            if (allPassed)
            {
                MessageBox.Show("Congratulations! You have passed all the tests!");
            }
        }


        /// <summary>
        /// Collects lines from finished groups. Each failing group adds a header line and its error
        /// messages. A finished group with no failure whose status still reads Pending adds a
        /// Pending line. Groups still running are left out.
        /// </summary>
        public void Report(object param)
        {
            //Initial Process: Report all failures
            failedResults.Clear();
            string preFault = "";
            foreach (BaseTestVM result in Tests)
            {
                if (result.TestComplete)
                {
                    if (result.IsVisible)
                    {
                        failedResults.Add(result.DisplayName + ":\r\n  ");

                        foreach (string resultMsg in result.getErrorMessage())
                        {
                            failedResults.Add(resultMsg + "\r\n ");
                        }
                    }
                    else
                    {
                        if (result.Status == "Pending") 
                        {
                            failedResults.Add("Pending " + result.DisplayName);
                        }
                    }
                }
            }
            string systemIp = "";
            // Lists each IPv4 address of this machine, one per line.
            var host = Dns.GetHostAddresses(Dns.GetHostName());

            foreach (IPAddress ip in host.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray())
            {
                systemIp += ("\r\nIP: " + ip.ToString() + " ");
            }
            string proxyWarn = "";

            // A proxy is reported when the default proxy maps the test address to anything other
            // than itself.
            if (System.Net.WebRequest.DefaultWebProxy.GetProxy(new Uri("http://core1.videophone.example/")) != new Uri("http://core1.videophone.example/"))
            {
                proxyWarn += ("\r\nWeb Proxy Detected! ");
            }



            string fileContent = "";
            foreach (string msg in failedResults)
            {
                fileContent += msg;
            }
            // An empty result means no group added a line to the report.
            if (fileContent == "")
            {
                fileContent += "All Tests Passed";
                fileContent += systemIp;
                fileContent += proxyWarn;
                fileContent += preFault;
                // The braced timestamp must stay last: TestViewerVM uses the text after the first
                // brace, minus the final character, as the history key.
                fileContent += " {" + DateTime.Now.ToString() + "}";
            }
            else
            {
                //remove annoying extra chars
                fileContent = fileContent.Substring(0, fileContent.Count() - 2);
                fileContent += systemIp;
                fileContent += proxyWarn;
                fileContent += preFault;
                fileContent += " {" + DateTime.Now.ToString() + "}";
            }
            saveReport(fileContent);
        }

        /// <summary>
        /// Appends the report as a new Logs element, in the namespace named Namespace, to the
        /// history root. If the existing file cannot be loaded, it starts a new TestLogs document
        /// instead, then offers to open the viewer.
        /// </summary>
        private void saveReport(string detailsIN)
        {
            //try to open doc for reading
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Marks that the file has loaded, so the filter below handles load failures only. An
            // exception after that point goes to the caller.
            bool historyLoaded = false;
            try
            {
                doc.Load("TestHistory.xml");
                historyLoaded = true;
                
                //add doc to history results
                System.Xml.XmlNode node = doc.CreateNode("element", "Logs", "Namespace");
                node.InnerText = detailsIN;
                // Appending a node that is already a child moves it to the end; going through a
                // copy of the list, each entry is moved in turn, so existing entries keep their order.
                foreach (System.Xml.XmlNode item in doc.DocumentElement.ChildNodes.Cast<System.Xml.XmlNode>().ToList())
                {
                    doc.DocumentElement.AppendChild(item);
                }
                doc.DocumentElement.AppendChild(node);
                // With this set, Save writes the document without adding indentation.
                doc.PreserveWhitespace = true;
                doc.Save("TestHistory.xml");
                // Uses the Windows Forms message box for its Yes/No result; Yes opens the viewer.
                if (System.Windows.Forms.MessageBox.Show("Would you like to open the Test History?", "New Log Created", System.Windows.Forms.MessageBoxButtons.YesNo) == (System.Windows.Forms.DialogResult.Yes))
                {
                    openTestHistory();
                }

            }
            catch when (!historyLoaded)
            {
                // if opening doc fails, create new doc; a later failure leaves the history file as it is
                doc.LoadXml("<TestLogs></TestLogs>");
                System.Xml.XmlNode node = doc.CreateNode("element", "Logs", "Namespace");
                node.InnerText = detailsIN;
                doc.DocumentElement.AppendChild(node);
                doc.PreserveWhitespace = true;
                doc.Save("TestHistory.xml");
                if (System.Windows.Forms.MessageBox.Show("Would you like to open the Test History?", "New Log Created", System.Windows.Forms.MessageBoxButtons.YesNo) == (System.Windows.Forms.DialogResult.Yes))
                {
                    openTestHistory();
                }

            }
        }
        /// <summary>
        /// Shows the viewer only if the history file still loads, and otherwise returns quietly.
        /// The loaded document serves only as that check.
        /// </summary>
        private void openTestHistory()
        {
            //Open logs in new window
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.Load("TestHistory.xml");
            }
            catch
            {
                return;
            }
            testViewer historyViewer = new testViewer();
            historyViewer.ShowDialog();
        }
    }
}
