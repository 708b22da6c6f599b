/*
 * Shows a yes/no window owned by the application's main window that ends when an int message
 * tagged "YesNoComplete" arrives through the Catel mediator. Construction subscribes, OnComplete
 * ends the window, OnClosed unsubscribes, and each activation repositions it over the owner.
 */
using System;
using System.Windows;
using Catel.IoC;
using Catel.Messaging;
using MahApps.Metro.Controls;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for MetroYesNoDialog.xaml
    /// </summary>
    public partial class MetroYesNoDialog : MetroWindow
    {
        public MetroYesNoDialog()
        {
            this.InitializeComponent();
            var serviceLocator = ServiceLocator.Default;
            var mediator = serviceLocator.ResolveType<IMessageMediator>();
            // Unregister then Register guarantees a single handler for this instance even if it
            // was already subscribed.
            mediator.Unregister<int>(this, OnComplete, "YesNoComplete");
            mediator.Register<int>(this, OnComplete, "YesNoComplete");
            this.Owner = Application.Current.MainWindow;
        }

        void OnComplete(int completeCode)
        {
            // The code sent is not read, so the window's own result is true whatever value the
            // message carries.
            if (DialogResult == true)
            {
                this.Close();
            }
            else
            {
                try
                {
                    // Throws for a window shown without ShowDialog; the catch then closes it
                    // directly.
                    DialogResult = true;
                }
                catch
                {
                    this.Close();
                }
            }
        }
        /// <summary>
        /// A closed dialog no longer answers the completion message of a later one.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "YesNoComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (Owner != null)
            {
                if (Owner.WindowState == WindowState.Maximized)
                {
                    Left = 0;
                    // A maximized owner with ActualHeight 800 gives Top 300 for the assumed
                    // 200-pixel height.
                    Top = (Owner.ActualHeight - 200) / 2;
                    Width = Owner.ActualWidth;
                }
                else if(Owner.IsVisible)
                {
                    Left = Owner.Left + 1;
                    Top = Owner.Top + ((Owner.Height - 200) / 2);
                    Width = Owner.Width - 2;   
                }
                else
                {
                    // With a hidden, non-maximized owner the dialog closes instead of positioning.
                    this.Close();
                }
            }
            base.OnActivated(e);
        }
    }
}
