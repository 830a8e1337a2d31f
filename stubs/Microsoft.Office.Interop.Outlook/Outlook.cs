// Stand-in for Outlook's interop assembly: Outlook is a host program that is not on these
// machines. It holds only the members TestViewerVM.SendFile uses, and Display writes the mail's
// addressee and attachments to the console instead of opening a message window.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public interface _MailItem
    {
        string To { get; set; }
        Attachments Attachments { get; }
        void Display(object Modal);
    }

    public class Attachments
    {
        internal List<string> Files { get; } = new List<string>();

        public object Add(object Source, object Type, object Position, object DisplayName)
        {
            Files.Add(DisplayName + ": " + Source);
            return null;
        }
    }

    internal class MailItem : _MailItem
    {
        public string To { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        public void Display(object Modal)
        {
            Console.WriteLine("To: " + To);
            foreach (string file in Attachments.Files)
            {
                Console.WriteLine("Attachment " + file);
            }
        }
    }
}
