/*
 * Shows security settings in a window that finishes when an Int32 message tagged
 * "SettingsComplete" is delivered through the message mediator; the handler is registered in the
 * constructor and removed in OnClosed. On that message, the dialog is accepted by setting
 * DialogResult to true, or closed directly if the result is already true. Each activation places
 * the window across its owner, centred vertically by a height of 200.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Catel.Messaging;
using Catel.IoC;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for SecuritySettingsDialog.xaml
    /// </summary>
    public partial class SecuritySettingsDialog : MahApps.Metro.Controls.MetroWindow
    {
        public SecuritySettingsDialog()
        {
            InitializeComponent();

            IServiceLocator locator = ServiceLocator.Default;
            IMessageMediator messageMediator = locator.ResolveType<IMessageMediator>();
            // Removing first keeps this instance to one registration of OnComplete.
            messageMediator.Unregister<Int32>(this, OnComplete, "SettingsComplete");
            messageMediator.Register<Int32>(this, OnComplete, "SettingsComplete");
        }

        private void OnComplete(Int32 completeCode)
        {
            if (this.DialogResult == true)
            {
                this.Close();
            }
            else
            {
                this.DialogResult = true;
            }

            return;
        }

        /// <summary>
        /// A closed dialog no longer answers the completion message of a later one.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<Int32>(this, OnComplete, "SettingsComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == System.Windows.WindowState.Maximized)
                {
                    // When the owner is maximized, its Left and Top are not added: the window
                    // starts at screen left and uses the owner's rendered size.
                    this.Left = 0;
                    this.Top = (this.Owner.ActualHeight - 200) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    this.Top = this.Owner.Top + (this.Owner.Height - 200) / 2;
                    this.Width = this.Owner.Width - 2;
                }
            }

            base.OnActivated(e);
        }
    }
}
