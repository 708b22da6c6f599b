/*
 * A sync dialog that waits for an integer "SyncDialogComplete" message from Catel's message
 * mediator, then sets its DialogResult or closes. It registers for the message when built and
 * unregisters when closed. Each time it is activated with an owner, it spreads across the owner's
 * width, vertically centred.
 */
using System;
using Catel.IoC;
using Catel.Messaging;
using MahApps.Metro.Controls;
using System.Windows;
namespace RalleVan.Views
{
    /// <summary>
    ///     Interaction logic for SyncCompleteDialog.xaml
    /// </summary>
    public partial class SyncCompleteDialog : MetroWindow
    {
        public SyncCompleteDialog()
        {
            InitializeComponent();
            var serviceLocator = ServiceLocator.Default;
            var messageMediator = serviceLocator.ResolveType<IMessageMediator>();
            // Unregistering first keeps at most one handler for this window under this tag.
            messageMediator.Unregister<int>(this, OnComplete, "SyncDialogComplete");
            messageMediator.Register<int>(this, OnComplete, "SyncDialogComplete");
        }

        /// <summary>
        /// The message's integer value is ignored. The first message sets DialogResult to true. If
        /// DialogResult is already true, the window calls Close directly.
        /// </summary>
        private void OnComplete(int completeCode)
        {
            if (DialogResult == true)
            {
                Close();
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
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "SyncDialogComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Without an owner, the window keeps its current position and size.
            if(Owner != null)
            {
                if(this.Owner.WindowState == WindowState.Maximized)
                {
                    this.Left = 0;
                    // Centres a 200-unit-tall band on the owner, e.g. an owner 800 high gives Top
                    // 300.
                    this.Top = (this.Owner.ActualHeight - 200) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    // Insets one unit on each side. For example, an owner at Left 100 and Width
                    // 1000 gives Left 101 and Width 998.
                    this.Left = this.Owner.Left + 1;
                    this.Top = this.Owner.Top + ((this.Owner.Height - 200) / 2);
                    this.Width = this.Owner.Width - 2;                    
                }
            }
            base.OnActivated(e);
        }
    }
}
