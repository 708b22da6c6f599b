/*
 * Hosts a folder-tree control in a window. When a view model is given, it receives a reference to
 * the control, seeds it with its initial folder and that folder's connection ID, and gets the
 * control's selected path back on OK. Create and Refresh pass straight to the control. OK and
 * Cancel set DialogResult when the window is shown modally and call Close otherwise, and each
 * activation lays the window across its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using RalleVan.Controls;
using RalleVan.ViewModels;
using RalleVan.SyncModelLiveClass;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for FolderPicker.xaml
    /// </summary>
    /// 
    public partial class FolderPicker : MahApps.Metro.Controls.MetroWindow
    {
        private FolderPickerViewModel viewModel = null;
        public FolderPicker()
            : this(null)
        {
        }

        public FolderPicker(FolderPickerViewModel viewModel)
        {
            this.InitializeComponent();
            this.viewModel = viewModel;
            // Without a view model, as with the parameterless constructor, the control is not
            // initialised here and OK copies no path.
            if (viewModel != null)
            {
                viewModel.FolderPickerControl = FolderPickerControl;
                FolderPickerControl.Init(viewModel.InitialFolderModel, viewModel.InitialFolderModel.ConnectionID);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.SelectedPath = this.FolderPickerControl.SelectedPath;
            }
            // As with Cancel, a modeless picker is closed directly.
            if (ComponentDispatcher.IsThreadModal)
            {
                // Setting DialogResult is only allowed on a window shown by ShowDialog, where it
                // also closes the window.
                this.DialogResult = true;
            }
            else
            {
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                this.DialogResult = false;
            }
            else
            {
                Close();
            }
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            this.FolderPickerControl.CreateNewFolder();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.FolderPickerControl.RefreshTree();
        }

        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.Left = 0;
                    this.Top = (this.Owner.ActualHeight - 200) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    // Example: an owner at Left 10, Top 100, Width 900 and Height 800 gives Left
                    // 11, Top = 100 + (800 - 200) / 2 = 400 and Width 898, an inset of 1 unit on
                    // each side.
                    this.Top = this.Owner.Top + (this.Owner.Height - 200) / 2;
                    this.Width = this.Owner.Width - 2;
                }
            }

            base.OnActivated(e);
        }
    }
}
