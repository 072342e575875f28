// Stand-in for Microsoft Outlook's interop types (Microsoft.Office.Interop.Outlook), which no package registry
// serves here, for an Outlook that does not run here: the explorer has no selection, so there is no mail item
// whose attachments could be saved. Only the members that ClipboardFileGroupDescriptorHandler calls.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook itself
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The explorer window that is active
        /// </summary>
        /// <returns>an explorer with nothing selected</returns>
        public Explorer ActiveExplorer()
        {
            return new Explorer();
        }
    }

    /// <summary>
    /// An explorer window
    /// </summary>
    public class Explorer
    {
        /// <summary>
        /// The items selected in it: none, as no Outlook runs
        /// </summary>
        public Selection Selection = new Selection();
    }

    /// <summary>
    /// The items selected in an explorer, counted from 1
    /// </summary>
    public class Selection
    {
        private List<object> Items = new List<object>();

        public int Count
        {
            get { return Items.Count; }
        }

        public object this[int Index]
        {
            get { return Items[Index - 1]; }
        }
    }

    /// <summary>
    /// A mail item and its attachments
    /// </summary>
    public class MailItem
    {
        public Attachments Attachments = new Attachments();
    }

    /// <summary>
    /// The attachments of a mail item, counted from 1
    /// </summary>
    public class Attachments
    {
        private List<Attachment> Items = new List<Attachment>();

        public int Count
        {
            get { return Items.Count; }
        }

        public Attachment this[int Index]
        {
            get { return Items[Index - 1]; }
        }
    }

    /// <summary>
    /// One attachment of a mail item
    /// </summary>
    public class Attachment
    {
        public string FileName = "";

        /// <summary>
        /// Save the attachment to a file: no Outlook runs here to give its content
        /// </summary>
        /// <param name="Path">The file's path</param>
        public void SaveAsFile(string Path)
        {
            throw new System.NotSupportedException("Outlook does not run here.");
        }
    }
}
