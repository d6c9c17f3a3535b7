// Stand-in for Outlook Redemption, a COM library that no package registry serves: only the
// members that PSTReader calls. A "PST" store here is a plain text file that holds the saved
// contacts as vCards, one after another.
using System.Collections.Generic;
using System.IO;

namespace Redemption
{
    public interface RDOSession
    {
        RDOPstStore LogonPstStore(object Path, object Format, object DisplayName, object Password, object Encryption);

        void Logoff();
    }

    public class RDOSessionClass : RDOSession
    {
        /// <summary>
        /// Opens the store at Path, creating its file when it does not exist yet.
        /// </summary>
        public RDOPstStore LogonPstStore(object Path, object Format, object DisplayName, object Password, object Encryption)
        {
            string path = (string)Path;
            if (!File.Exists(path))
            {
                File.WriteAllText(path, string.Empty);
            }
            return new RDOPstStore(path);
        }

        /// <summary>
        /// Ends the session. A store here keeps no file open between saves, so nothing is left to
        /// release.
        /// </summary>
        public void Logoff()
        {
        }
    }

    public class RDOPstStore
    {
        private static readonly string[] StandardFolders = { "Deleted Items", "Inbox", "Outbox", "Sent Items", "Calendar", "Contacts", "Journal", "Notes", "Tasks", "Drafts" };

        internal RDOPstStore(string path)
        {
            FilePath = path;
            IPMRootFolder = new RDOFolder(this, "Top of Personal Folders");
        }

        internal string FilePath { get; private set; }

        public RDOFolder IPMRootFolder { get; private set; }

        /// <summary>
        /// Adds the standard folders that the root folder lacks.
        /// </summary>
        public void ValidateIPMTree()
        {
            foreach (string name in StandardFolders)
            {
                if (!IPMRootFolder.Folders.Exists(f => f.Name == name))
                {
                    IPMRootFolder.Folders.Add(new RDOFolder(this, name));
                }
            }
        }
    }

    public class RDOFolder
    {
        internal RDOFolder(RDOPstStore store, string name)
        {
            Store = store;
            Name = name;
            Folders = new List<RDOFolder>();
            Items = new RDOItems(this);
        }

        internal RDOPstStore Store { get; private set; }

        public string Name { get; set; }

        public List<RDOFolder> Folders { get; private set; }

        public RDOItems Items { get; private set; }

        /// <summary>
        /// 2 (a contact item) in the Contacts folder, 0 (a mail item) elsewhere.
        /// </summary>
        public int DefaultItemType
        {
            get { return Name == "Contacts" ? 2 : 0; }
        }
    }

    public class RDOItems
    {
        private readonly RDOFolder folder;

        internal RDOItems(RDOFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Creates a new, unsaved contact item in this folder.
        /// </summary>
        public object Add(object Type)
        {
            return new RDOContactItem(folder);
        }
    }
}
