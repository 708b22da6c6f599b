using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using ElretraUltrasyncLib;
using RalleVan.Common;
using RalleVan.Models;
using RalleVan.Views;
using TraceTool;

namespace RalleVan.SyncModelLiveClass
{
    /// <summary>
    /// Folder tree of the folder picker. Connection id 0 browses the local disk, any other id the
    /// folders listed over that connection. The root folder is the top node; subfolders are read
    /// when a node is first expanded. Each node's Tag holds its path.
    /// </summary>
    public class FolderPickerControl : UserControl
    {
        /// <summary>
        /// Child of a node whose subfolders are not read yet.
        /// </summary>
        private const string NotLoaded = "...";

        private readonly TreeView tree;
        private FolderModel rootFolder;
        private int connectionID;

        public FolderPickerControl()
        {
            tree = new TreeView();
            tree.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(OnItemExpanded));
            Content = tree;
        }

        /// <summary>
        /// Path of the selected node: native path when local, long path ("//?/C:/...") when remote.
        /// Null when nothing is selected, or only the top node of an "Other" root, whose path is "".
        /// </summary>
        public string SelectedPath
        {
            get
            {
                TreeViewItem item = tree.SelectedItem as TreeViewItem;
                string path = item != null ? item.Tag as string : null;
                return path != "" ? path : null;
            }
        }

        /// <summary>
        /// Shows the tree of the given root, on the local disk (connectionID 0) or on that connection.
        /// </summary>
        public void Init(FolderModel root, int connectionID)
        {
            this.rootFolder = root;
            this.connectionID = connectionID;
            RefreshTree();
        }

        /// <summary>
        /// Rebuilds the tree from the root, which is selected and expanded.
        /// </summary>
        public void RefreshTree()
        {
            try
            {
                tree.Items.Clear();
                string path = (rootFolder != null && rootFolder.FolderRoot != null) ? rootFolder.FolderRoot : "";
                string header = path;
                if (header == "")
                {
                    header = (rootFolder != null && !String.IsNullOrEmpty(rootFolder.FolderName)) ? rootFolder.FolderName : "/";
                }
                TreeViewItem top = CreateNode(path, header, true);
                tree.Items.Add(top);
                LoadChildren(top);
                top.IsExpanded = true;
                top.IsSelected = true;
            }
            catch (Exception ex)
            {
                TTrace.Error.Send("Error building the folder tree in RefreshTree", ex.Message);
            }
        }

        /// <summary>
        /// Asks for a name and adds that folder under the selected node. Locally the folder is created
        /// at once; remotely only the node is added and the sync creates the folder on the other side.
        /// </summary>
        public void CreateNewFolder()
        {
            try
            {
                TreeViewItem selected = tree.SelectedItem as TreeViewItem;
                string parentPath = selected != null ? selected.Tag as string : null;
                if (String.IsNullOrEmpty(parentPath))
                {
                    TTrace.Warning.Send("CreateNewFolder: no folder selected to create the new folder in");
                    return;
                }

                InputDialog dialog = new InputDialog();
                dialog.Owner = Window.GetWindow(this);
                dialog.Message = "Name of the new folder:";
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
                string name = dialog.InputText != null ? dialog.InputText.Trim() : "";
                if (name == "")
                {
                    return;
                }
                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
                {
                    TTrace.Error.Send("CreateNewFolder: invalid folder name", name);
                    return;
                }

                if (IsNotLoaded(selected))
                {
                    LoadChildren(selected);
                }

                string newPath;
                if (connectionID == 0)
                {
                    newPath = Path.Combine(parentPath, name);
                    Directory.CreateDirectory(newPath);
                    LoadChildren(selected);
                }
                else
                {
                    newPath = parentPath.TrimEnd('/') + "/" + name;
                    if (FindChild(selected, newPath) == null)
                    {
                        selected.Items.Add(CreateNode(newPath, name, false));
                    }
                }

                selected.IsExpanded = true;
                TreeViewItem newItem = FindChild(selected, newPath);
                if (newItem != null)
                {
                    newItem.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                TTrace.Error.Send("Error creating a folder in CreateNewFolder", ex.Message);
            }
        }

        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null && IsNotLoaded(item))
            {
                LoadChildren(item);
            }
        }

        private static TreeViewItem CreateNode(string path, string header, bool mayHaveChildren)
        {
            TreeViewItem item = new TreeViewItem();
            item.Header = header;
            item.Tag = path;
            if (mayHaveChildren)
            {
                item.Items.Add(NotLoaded);
            }
            return item;
        }

        private static bool IsNotLoaded(TreeViewItem item)
        {
            return item.Items.Count == 1 && item.Items[0] is string;
        }

        private static TreeViewItem FindChild(TreeViewItem parent, string path)
        {
            foreach (object child in parent.Items)
            {
                TreeViewItem item = child as TreeViewItem;
                if (item != null && (item.Tag as string) == path)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the node's children with the subfolders of its path.
        /// </summary>
        private void LoadChildren(TreeViewItem item)
        {
            string path = item.Tag as string ?? "";
            item.Items.Clear();
            List<KeyValuePair<string, string>> folders = connectionID == 0 ? ListLocal(path) : ListRemote(path);
            foreach (KeyValuePair<string, string> folder in folders)
            {
                item.Items.Add(CreateNode(folder.Key, folder.Value, true));
            }
        }

        /// <summary>
        /// Subfolders (path, name) of a local folder; for "" the ready drives.
        /// </summary>
        private static List<KeyValuePair<string, string>> ListLocal(string path)
        {
            List<KeyValuePair<string, string>> folders = new List<KeyValuePair<string, string>>();
            try
            {
                if (path == "")
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive.IsReady)
                        {
                            folders.Add(new KeyValuePair<string, string>(drive.RootDirectory.FullName, drive.Name));
                        }
                    }
                }
                else
                {
                    string[] dirs = Directory.GetDirectories(path);
                    Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
                    foreach (string dir in dirs)
                    {
                        folders.Add(new KeyValuePair<string, string>(dir, Path.GetFileName(dir)));
                    }
                }
            }
            catch (Exception ex)
            {
                TTrace.Error.Send(String.Format("Error listing local folder: {0}", path), ex.Message);
            }
            return folders;
        }

        /// <summary>
        /// Subfolders (long path, name) of a remote folder as listed over the connection; for "" the
        /// device roots.
        /// </summary>
        private List<KeyValuePair<string, string>> ListRemote(string path)
        {
            List<KeyValuePair<string, string>> folders = new List<KeyValuePair<string, string>>();
            try
            {
                ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(connectionID);
                if (connection == null)
                {
                    TTrace.Error.Send(String.Format("No connection {0} to list folder: {1}", connectionID, path));
                    return folders;
                }
                string file = connection.List(path == "" ? "*" : path, ListFlags.DirectoriesOnly, 1, -1, -1);
                if (file == null)
                {
                    TTrace.Error.Send(String.Format("Listing remote folder failed: {0}", path));
                    return folders;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(file);
                foreach (XmlNode node in xmlDoc.SelectNodes("/Response/LS/Directory"))
                {
                    XmlCDataSection cdata = node.ChildNodes.Count > 0 ? node.ChildNodes[0] as XmlCDataSection : null;
                    if (cdata == null || String.IsNullOrEmpty(cdata.Value))
                    {
                        continue;
                    }
                    // The listed folder itself is not its own child.
                    if (cdata.Value.TrimEnd('/') == path.TrimEnd('/'))
                    {
                        continue;
                    }
                    folders.Add(new KeyValuePair<string, string>(cdata.Value, PathHelper.GetFolderName(cdata.Value)));
                }
            }
            catch (Exception ex)
            {
                TTrace.Error.Send(String.Format("Error listing remote folder: {0}", path), ex.Message);
            }
            return folders;
        }
    }
}
