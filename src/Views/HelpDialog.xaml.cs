/*
 * Shows help in a window that closes itself when the message mediator delivers an Int32 message
 * tagged "HelpComplete". The constructor registers the handler and OnClosed removes it. Before
 * ending the dialog, the handler lets pending dispatcher work run through DoEvents. Each
 * activation lays the window across its owner, using a height of 400 to centre it vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Catel.Messaging;
using Catel.IoC;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for HelpDialog.xaml
    /// </summary>
    public partial class HelpDialog : MahApps.Metro.Controls.MetroWindow
    {
        public HelpDialog()
        {
            InitializeComponent();

            IServiceLocator locator = ServiceLocator.Default;
            IMessageMediator messageMediator = locator.ResolveType<IMessageMediator>();
            // Removing before adding keeps this instance to one registration of OnComplete for the
            // tag.
            messageMediator.Unregister<Int32>(this, OnComplete, "HelpComplete");
            messageMediator.Register<Int32>(this, OnComplete, "HelpComplete");
        }

        private void OnComplete(Int32 completeCode)
        {
            this.DoEvents();
            // A result already set to true means the dialog has been accepted, so the window is
            // closed directly; otherwise setting true ends a modal dialog.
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

        //Replacement for DoEvents
        public void DoEvents()
        {
            // Queues ExitFrame at Background priority and runs a nested message loop; work queued
            // at higher priority, such as layout and rendering, runs before ExitFrame stops the
            // loop and PushFrame returns.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);

        }

        public Object ExitFrame(Object f)
        {
            ((DispatcherFrame)f).Continue = false;
            // DispatcherOperationCallback must return an object, so null is returned.
            return null;
        }

        /// <summary>
        /// A closed dialog no longer answers the completion message of a later one.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<Int32>(this, OnComplete, "HelpComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.Left = 0;
                    this.Top = (this.Owner.ActualHeight - 400) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    this.Top = this.Owner.Top + (this.Owner.Height - 400) / 2;
                    this.Width = this.Owner.Width - 2;
                }
            }

            base.OnActivated(e);
        }
    }
}
