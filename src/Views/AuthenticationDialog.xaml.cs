/*
 * A window that closes itself when an int message tagged "AuthenticationComplete" arrives through
 * the Catel message mediator. The constructor registers the handler and the Closed handler
 * unregisters it. The isOK flag tells a message-driven close from any other close, which gets a
 * false result. On activation the window is stretched across its owner and placed vertically by
 * its offset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.MVVM.Services;
using Catel.Messaging;

using TraceTool;

using RalleVan.Properties;

namespace RalleVan.Views
{
	/// <summary>
	/// Interaction logic for AuthenticationDialog.xaml.
	/// </summary>
	public partial class AuthenticationDialog : MetroWindow
    {
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationDialog" /> class.
		/// </summary>
		public AuthenticationDialog()
        {
			this.InitializeComponent();

			IServiceLocator serviceLocator = ServiceLocator.Default;
			IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
			// Unregistering first keeps one registration per instance, so a message never runs
			// OnComplete twice.
			messageMediator.Unregister<int>(this, OnComplete, "AuthenticationComplete");
			messageMediator.Register<int>(this, OnComplete, "AuthenticationComplete");
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets called when the authentication dialog should close
		/// </summary>
		/// <param name="completeCode">The complete code.</param>
		private void OnComplete(int completeCode)
		{
			if (this.DialogResult == true)
			{
				Close();
			}
			else
			{
				isOK = true;
				// On a window shown with ShowDialog, setting DialogResult closes it and ShowDialog
				// returns true.
				this.DialogResult = true;
			}
		}

        #endregion

		#region Window Events

		bool isOK = false;

        protected override void OnActivated(EventArgs e)
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState == WindowState.Maximized)
                {
                    this.Left = 0;
                    // Maximized owners are treated as sitting at screen origin, so only their
                    // actual size is used.
                    this.Top = (this.Owner.ActualHeight - 200) / 2;
                    this.Width = this.Owner.ActualWidth;
                }
                else
                {
                    this.Left = this.Owner.Left + 1;
                    // For an owner at Top 100 with Height 800, Top becomes 100 + 300 = 400; width
                    // is inset by one on each side.
                    this.Top = this.Owner.Top + (this.Owner.Height - 200) / 2;
                    this.Width = this.Owner.Width - 2;
                }
            }

            base.OnActivated(e);
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // A closed dialog no longer answers the completion message of a later one.
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "AuthenticationComplete");
        }

		private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (!isOK)
			{
				// This is reached for any close not caused by OnComplete, so the caller sees
				// false.
				this.DialogResult = false;
			}
		}
		#endregion
	}
}
