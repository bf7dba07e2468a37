/*
 * Shows a lazily filled folder tree rooted at Desktop, with My Documents and This PC below it.
 * Each node's Tag holds either a path string or an Environment.SpecialFolder value, and ExplorNode
 * uses that to choose between listing subdirectories and listing drives. ExpandNode loads a node
 * and its children one level ahead, so expand marks appear before the user opens a branch. Setting
 * SelectedPath walks down from the drive nodes to the deepest loaded node that contains the path
 * and selects it. Selecting a node by hand feeds its path back into SelectedPath, which raises
 * SelecttionChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SelsaRix.UI.Controls
{
    public partial class FolderBrowserControl : UserControl
    {
        string _selectedPath;
        /// <summary>
        /// Stays true while Goto moves the selection, so treeView_AfterSelect ignores those
        /// programmatic selections instead of writing SelectedPath again.
        /// </summary>
        bool _inGoto;
        /// <summary>
        /// Raised after every change of SelectedPath with the new value, which can be null.
        /// </summary>
        public event Action<FolderBrowserControl, string> SelecttionChanged;

        public string SelectedPath
        { 
            get { return _selectedPath; } 
            set 
            { 
                // Uses ordinal, case-sensitive comparison, so "C:\a" and "C:\A" count as a change
                // even though Goto matches them alike.
                if (!string.Equals(_selectedPath, value))
                {
                    _selectedPath = value;
                    _inGoto = true;
                    // The finally clears the flag even if Goto throws, but the event below is then
                    // skipped.
                    try
                    {
                        Goto(_selectedPath);
                    }
                    finally
                    {
                        _inGoto = false;
                    }
                    SelecttionChanged?.Invoke(this, _selectedPath);
                }
            } 
        }

        /// <summary>
        /// Values are ImageList indices in designer order. Undefined equals File (0) and USBDrive
        /// equals Drive (7), so SystemDrive is 8 and CdRom is 10.
        /// </summary>
        protected enum IconID
        {
            Undefined = 0,
            File = 0,
            Folder,
            NetworkFolder,
            Desktop,
            MyComputer,
            MyDocuments,
            Network,
            Drive,
            USBDrive = Drive,
            SystemDrive,
            NetworkDrive,
            CdRom,
        }

        /// <summary>
        /// Goto starts its search among this node's drive children, so only paths under a listed
        /// drive can be selected.
        /// </summary>
        TreeNode MyComputerNode { get; set; }

        public FolderBrowserControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it needs treeView to exist.
            PopulateTreeView();
        }

        /// <summary>
        /// Name is also the key that Nodes.ContainsKey checks for drives. Since Undefined equals
        /// File, passing File as selectedIcon gives the same result as omitting it.
        /// </summary>
        protected TreeNode CreateNode(string text, IconID icon, IconID selectedIcon = IconID.Undefined)
        {
            return new TreeNode { 
                Name = text, 
                Text = text, 
                ImageIndex = (int)icon, 
                SelectedImageIndex = (int)(selectedIcon == IconID.Undefined ? icon : selectedIcon)
            };
        }

        void PopulateTreeView()
        {
            var desctopNode = CreateNode("Desktop", IconID.Desktop);
            desctopNode.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            treeView.Nodes.Add(desctopNode);

            var foldersNode = CreateNode("My Documents", IconID.MyDocuments);
            foldersNode.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            desctopNode.Nodes.Add(foldersNode);

            MyComputerNode = CreateNode("This PC", IconID.MyComputer);
            // An enum Tag, not a path, sends this node to ExploreMyComputer when it is explored.
            MyComputerNode.Tag = Environment.SpecialFolder.MyComputer;
            MyComputerNode.EnsureVisible();
            desctopNode.Nodes.Add(MyComputerNode);

            // Lists the desktop folders, then explores every child, so My Documents, the drives
            // and each desktop folder get their first level.
            ExpandNode(desctopNode);
        }

        /// <summary>
        /// Adds child nodes for subdirectories of the path in Tag. On any exception the node stays
        /// as it is.
        /// </summary>
        void ExploreDirectory(TreeNode parentNode)
        {
            string[] subDirs;
            try
            {
                subDirs = Directory.GetDirectories(parentNode.Tag.ToString());
            }
            catch (IOException)
            {
                return; 
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }

            // A non-empty listing whose length equals the current child count is treated as
            // already loaded.
            if (0 < subDirs.Length && subDirs.Length == parentNode.Nodes.Count)
            {
                return;
            }

            // This comparison is ordinal, so only subdirectories whose exact path has no node yet
            // are added. For example, with 3 subdirectories and 2 children, just the missing one
            // is added. Vanished folders are never removed.
            var loadedDirs = new HashSet<string>(from n in parentNode.Nodes.OfType<TreeNode>() select n.Tag.ToString());

            var nodes = new List<TreeNode>();
            foreach (var subDir in subDirs)
            {
                if (!loadedDirs.Contains(subDir))
                {
                    var name = Path.GetFileName(subDir);
                    var dirNode = CreateNode(name, IconID.Folder);
                    dirNode.Tag = subDir;
                    nodes.Add(dirNode);
                }
            }

            parentNode.Nodes.AddRange(nodes.ToArray());
        }

        void ExploreMyComputer()
        {
            var drives = DriveInfo.GetDrives();
            // The same count shortcut as in ExploreDirectory, applied to drives.
            if (0 < drives.Length && drives.Length == MyComputerNode.Nodes.Count)
            {
                return;
            }

            // Root of the Windows directory, e.g. C:\, in the same form as DriveInfo.Name so the
            // two can be compared.
            // Mono's SystemDirectory is empty, and its root with the separator added is /.
            var systemDrivePath = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);

            foreach (var drive in drives)
            {
                // Drive nodes are keyed by drive.Name through CreateNode, so a drive that is
                // already listed is skipped.
                if (MyComputerNode.Nodes.ContainsKey(drive.Name))
                {
                    continue;
                }
                // VolumeLabel is read only from ready drives. A drive that is not ready keeps a
                // null label unless a default applies below.
                string label = drive.IsReady ? drive.VolumeLabel : null;
                TreeNode node;
                try
                {
                    node = CreateNode(drive.Name, IconID.Drive);
                    node.Tag = drive.Name;
                }
                catch (Exception)
                {
                    continue;
                }


                // Other drive types, and fixed drives other than the system one, keep the Drive
                // icon.
                switch (drive.DriveType)
                {
                    case DriveType.CDRom:
                        node.ImageIndex = (int)IconID.CdRom;
                        node.SelectedImageIndex = (int)IconID.CdRom;
                        break;
                    case DriveType.Network:
                        node.ImageIndex = (int)IconID.NetworkDrive;
                        node.SelectedImageIndex = (int)IconID.NetworkDrive;
                        break;
                    case DriveType.Removable:
                        node.ImageIndex = (int)IconID.USBDrive;
                        node.SelectedImageIndex = (int)IconID.USBDrive;
                        if (string.IsNullOrWhiteSpace(label))
                        {
                            label = "USB Drive";
                        }
                        break;
                    case DriveType.Fixed:
                        if (string.Equals(systemDrivePath, drive.Name))
                        {
                            node.ImageIndex = (int)IconID.SystemDrive;
                            node.SelectedImageIndex = (int)IconID.SystemDrive;
                        }
                        if (string.IsNullOrWhiteSpace(label))
                        {
                            label = "Local Disk";
                        }
                        break;

                }

                // For example, a fixed C:\ with no label becomes "Local Disk (C:\)". A not-ready
                // CD drive shows just "D:\".
                if (!string.IsNullOrWhiteSpace(label))
                {
                    node.Text = string.Format("{0} ({1})", label, drive.Name);
                }

                MyComputerNode.Nodes.Add(node);
            }
        }

        void ExploreNetwork(TreeNode networkNode)
        {

        }

        void ExplorNode(TreeNode node)
        {
            if (node.Tag is Environment.SpecialFolder)
            {
                if (Equals(Environment.SpecialFolder.MyComputer, node.Tag))
                {
                    ExploreMyComputer();
                    return;
                    
                }

                if (Equals(Environment.SpecialFolder.NetworkShortcuts, node.Tag))
                {
                    ExploreNetwork(node);
                    return;
                }
            }
            else
            {
                ExploreDirectory(node);
            }
        }

        /// <summary>
        /// Exploring the children as well means their own children exist, so the tree shows expand
        /// marks one level ahead.
        /// </summary>
        void ExpandNode(TreeNode curentNode)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                ExplorNode(curentNode);
                foreach (TreeNode child in curentNode.Nodes)
                {
                    ExplorNode(child);
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns early on a blank path or when the path equals the selected node's Tag.
        /// </summary>
        void Goto(string path)
        {
            var cuttentSelectedPath = treeView.SelectedNode?.Tag.ToString();

            if (Equals(path, cuttentSelectedPath)) { return; }
            if(string.IsNullOrWhiteSpace(path)) { return; }

            var parentNodes = MyComputerNode.Nodes;
            var restartSearch = true;

            while (restartSearch)
            {
                restartSearch = false;

                foreach (TreeNode parentNode in parentNodes)
                {
                    // Both sides end in exactly one separator, so "C:\Data" does not match
                    // "C:\Database". For "C:\Data\Sub", node C:\ matches, then C:\Data, then
                    // C:\Data\Sub, whose children don't match, so the loop stops with Sub
                    // selected.
                    var parentPath = parentNode.Tag.ToString().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if ((path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(parentPath, StringComparison.OrdinalIgnoreCase))
                    {
                        ExpandNode(parentNode);
                        // Each matching level is expanded and selected in turn, so a missing path
                        // leaves its deepest existing ancestor selected.
                        treeView.SelectedNode = parentNode;
                        restartSearch = true;
                        parentNodes = parentNode.Nodes;
                        break;
                    }
                }

            }
        }

        private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            var node = e.Node;
            // Loads the grandchildren of the opened node.
            ExpandNode(node);
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Ignores selections made by Goto.
            if (_inGoto) { return; }
            var path = e.Node.Tag.ToString();

            // A Tag that names no existing directory or file sets SelectedPath to null. Otherwise
            // the setter's Goto finds the path already selected and returns, so only the event
            // fires.
            if (Directory.Exists(path) || File.Exists(path))
            {
                SelectedPath = path;
            }
            else
            {
                SelectedPath = null;
            }
        }
    }
}
