/*
 * A MetroWindow dialog that listens for the int message tagged "ConflictDialogComplete" on Catel's
 * shared message mediator and reacts to it by ending itself. It registers for the message when
 * constructed and unregisters when closed. Each time it is activated, it stretches across its
 * owner and centres itself vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Views;
using Catel.Data;
using RalleVan.ViewModels;
using Catel.Messaging;
using Catel.Windows.Controls;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for ConflictDialog.xaml
    /// </summary>
    public partial class ConflictDialog : MetroWindow
    {
        public ConflictDialog()
        {
            InitializeComponent();

            IServiceLocator locator = ServiceLocator.Default;
            var dialogCompleteMessageMediator = locator.ResolveType<IMessageMediator>();

            // Unregistering first keeps at most one registration of OnComplete for this window and
            // tag.
            dialogCompleteMessageMediator.Unregister<int>(this, OnComplete, "ConflictDialogComplete");
            dialogCompleteMessageMediator.Register<int>(this, OnComplete, "ConflictDialogComplete");
        }

        /// <summary>
        /// completeCode is ignored. For a window opened with ShowDialog, setting DialogResult to
        /// true closes it. WPF throws InvalidOperationException if DialogResult is set on a window
        /// not shown that way.
        /// </summary>
        private void OnComplete(int completeCode)
        {
            if (this.DialogResult == true)
            {
                this.Close();
            }
            else
            {
               this.DialogResult = true;
            }
        }
                
        /// <summary>
        /// A closed dialog no longer answers the completion message of a later one.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "ConflictDialogComplete");
            base.OnClosed(e);
        }

        /// <summary>
        /// This runs on every activation, so the dialog snaps back over its owner each time. A
        /// height of 400 is assumed. With a maximized owner 1000 high, Top = 300. With a normal
        /// owner at Left 100, Top 50, Width 1200, Height 800, the dialog gets Left 101, Top 250 and
        /// Width 1198, a one-pixel inset on each side.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == WindowState.Maximized)
                {
                    this.Left = 0;
                    this.Top = (this.Owner.ActualHeight - 400) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    this.Top = this.Owner.Top + ((this.Owner.Height - 400) / 2);
                    this.Width = this.Owner.Width - 2;
                }
            }            

            base.OnActivated(e);
        }
    }
}
