/*
 * Displays registration in a window that ends when an Int32 message tagged "RegistrationComplete"
 * arrives through the message mediator. The constructor registers OnComplete and OnClosed
 * unregisters it, so a closed dialog stops listening. Each activation spreads the window over its
 * owner's width and centres it vertically using a height of 300.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Catel.Messaging;
using Catel.IoC;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for RegistrationDialog.xaml
    /// </summary>
    public partial class RegistrationDialog : MahApps.Metro.Controls.MetroWindow
    {
        public RegistrationDialog()
        {
            InitializeComponent();

            IServiceLocator locator = ServiceLocator.Default;
            IMessageMediator messageMediator = locator.ResolveType<IMessageMediator>();
            // Unregistering first leaves this instance with a single handler for the tag.
            messageMediator.Unregister<Int32>(this, OnComplete, "RegistrationComplete");
            messageMediator.Register<Int32>(this, OnComplete, "RegistrationComplete");
        }

        private void OnComplete(Int32 completeCode)
        {
            // A result already true means the dialog has been accepted, so a repeated message is
            // ignored; otherwise setting true closes a modal dialog.
            if (this.DialogResult != null && (bool)this.DialogResult && this.DialogResult != null)
            {
                return;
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
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<Int32>(this, OnComplete, "RegistrationComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.Left = 0;
                    this.Top = (this.Owner.ActualHeight - 300) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    // Example: an owner at Top 50 with Height 700 gives Top = 50 + (700 - 300) / 2
                    // = 250.
                    this.Top = this.Owner.Top + (this.Owner.Height - 300) / 2;
                    this.Width = this.Owner.Width - 2;
                }
            }

            base.OnActivated(e);
        }
    }
}
