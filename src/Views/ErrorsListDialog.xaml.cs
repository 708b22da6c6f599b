/*
 * Shows the errors list in a window that ends itself when an int message tagged
 * "ErrorsListDialogComplete" arrives through the Catel message mediator. The constructor
 * subscribes, OnComplete ends the dialog, and OnClosed drops the subscription, so an instance
 * listens only while it exists and is open.
 */
using RalleVan.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using Catel.Messaging;
using Catel.IoC;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for ErrorsListDialog.xaml
    /// </summary>
    public partial class ErrorsListDialog : MetroWindow
    {
        public ErrorsListDialog()
        {
            this.InitializeComponent();
            var serviceLocator = ServiceLocator.Default;
            var mediator = serviceLocator.ResolveType<IMessageMediator>();
            // Unregistering first leaves a single subscription for this instance, so each message
            // calls OnComplete once.
            mediator.Unregister<int>(this, OnComplete, "ErrorsListDialogComplete");
            mediator.Register<int>(this, OnComplete, "ErrorsListDialogComplete");
        }

        void OnComplete(int completeCode)
        {
            // The int payload is ignored. Setting DialogResult true closes a window opened with
            // ShowDialog; the Close branch covers a result that is already true.
            if (DialogResult == true)
            {
                this.Close();
            }
            else
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// A closed dialog no longer answers the completion message of a later one.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "ErrorsListDialogComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (Owner != null)
            {
                // Placement assumes a dialog height of 400: a maximized owner with ActualHeight
                // 1000 gives Top 300.
                if (Owner.WindowState == WindowState.Maximized)
                {
                    Left = 0;
                    Top = (Owner.ActualHeight - 400) / 2;
                    Width = Owner.ActualWidth;
                }
                else
                {
                    // Leaves a 1-pixel inset on each side: an owner at Left 100 with Width 1200
                    // gives Left 101 and Width 1198.
                    Left = Owner.Left + 1;
                    Top = Owner.Top + ((Owner.Height - 400) / 2);
                    Width = Owner.Width - 2;                    
                }
            }
            base.OnActivated(e);
        }
    }
}
