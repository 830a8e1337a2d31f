/*
 * Backs the history viewer. At construction it reads each entry of TestHistory.xml into a map from
 * timestamp text to the entry's full text. The view picks a timestamp from HistoryNodesTimes and
 * shows its entry through SelectedItem and Data. The key is the text between the first opening
 * brace and the entry's last character, which matches the timestamp that MainResultsVM.Report
 * appends. SendFile attaches the whole history file to a new Outlook mail for the user to finish.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System;

namespace NetworkTestTool.ViewModel
{
    class TestViewerVM : ViewModelBase
    {
        /// <summary>
        /// Kept sorted by comparing the key text, so entries are ordered as strings rather than by
        /// time.
        /// </summary>
        private SortedDictionary<string, string> _historyNodes = new SortedDictionary<string, string>();
        private string _data = "";
        private string _selectedItem = "";
        public string Data
        {
            get { return _data; }
            set { if (_data != value) {
                    _data = value;
                    OnPropertyChanged("Data");
                } }
        }
        /// <summary>
        /// Setting it updates Data first and then raises the change for SelectedItem.
        /// </summary>
        public string SelectedItem
        {
            get { return _selectedItem; }
            set { if (_selectedItem != value)
                {
                    _selectedItem = value;
                    try
                    {
                        // A key not found throws here and is shown as possibly corrupted data; a
                        // cleared selection shows nothing.
                        Data = _selectedItem == null ? "" : _historyNodes[_selectedItem];
                    }
                    catch 
                    {
                        Data = "";
                        System.Windows.MessageBox.Show("Error Loading data, may be corrupted");
                    }
                  
                    OnPropertyChanged("SelectedItem");
                } }
        }


        public SortedDictionary<string, string> HistoryNodes
        {
            get { return _historyNodes; }
            set { if (_historyNodes != value)
                {
                    _historyNodes = value;
                    OnPropertyChanged("HistoryNodes");
                } }
        }

        /// <summary>
        /// Builds a new list of the keys, in the map's sorted order, on every get.
        /// </summary>
        public List<string> HistoryNodesTimes
        {
            get { return new List<string>(_historyNodes.Keys); }
            set
            {
                if (new List<string>(_historyNodes.Keys) != value)
                {
                    OnPropertyChanged("HistoryNodesTimes");
                }
            }
        }

        public TestViewerVM()
        {
            SendFileCommand = new RelayCommand(SendFile); 
            _historyNodes.Clear();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Resolved against the current working directory, the same place where the report is
            // saved.
            string path = System.IO.Path.GetFullPath("TestHistory.xml");
            try
            {
                doc.Load(path);
              
                foreach (System.Xml.XmlNode item in doc.DocumentElement.ChildNodes)
                {
                    // An entry with no timestamp has no key and is left out.
                    if (!item.InnerText.Contains("{"))
                    {
                        continue;
                    }
                    // For text ending "... {T}", splitting on the brace gives "T}" as the second
                    // piece, and dropping the last character leaves T.
                    string timestamp = item.InnerText.Split(new char[] { '{' })[1];
                    timestamp = timestamp.Substring(0, timestamp.Length - 1);
                    // A later entry with the same timestamp takes the place of the earlier one.
                    _historyNodes[timestamp] = item.InnerText;

                }

            }
            catch
            {
                // Any load or parse failure ends the scan here, keeps the entries already read,
                // and shows a message.
                System.Windows.MessageBox.Show("Error Finding the Test History");
            }
        }

        public ICommand SendFileCommand { get; set; }

        public void SendFile(object param)
        {
            //attach the test history to an email
            try
            {
                string path = System.IO.Path.GetFullPath("TestHistory.xml");
                // Creates an Outlook application object through COM interop; a failure in any of
                // these steps shows one message.
                Microsoft.Office.Interop.Outlook.Application OutlookApp = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook._MailItem oMailItem = (Microsoft.Office.Interop.Outlook._MailItem)(OutlookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem));
                oMailItem.To = "businesshelp@videophone.example";
                // Attached by value, as a copy of the file at this moment, under the name Test
                // Results.
                oMailItem.Attachments.Add(path, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, "Test Results");
                // Display(true) shows the mail modally, so this call waits until the user closes
                // it.
                oMailItem.Display(true);
            } catch {
                System.Windows.MessageBox.Show("Error Attaching file");
            }
        }
    }
}
