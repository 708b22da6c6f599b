/*
 * Shows the language selection window, closing it when an int message tagged
 * "SelectLanguagesComplete" arrives through the Catel mediator. Construction subscribes,
 * OnComplete ends the dialog, OnClosed unsubscribes, and every activation stretches the window
 * across the owner, vertically centred.
 */
using System;
using System.Windows;
using Catel.IoC;
using Catel.Messaging;
using RalleVan.ViewModels;
using MahApps.Metro.Controls;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for SelectLanguageDialog.xaml
    /// </summary>
    public partial class SelectLanguageDialog : MetroWindow
    {
        public SelectLanguageDialog()
        {
            this.InitializeComponent();

            var serviceLocator = ServiceLocator.Default;
            var mediator = serviceLocator.ResolveType<IMessageMediator>();
            // Unregistering before registering prevents a second subscription for the same
            // instance.
            mediator.Unregister<int>(this, OnComplete, "SelectLanguagesComplete");
            mediator.Register<int>(this, OnComplete, "SelectLanguagesComplete");
        }

        void OnComplete(int completeCode)
        {
            // The completion code is not used. Assigning true closes a window opened with
            // ShowDialog; an already true result falls through to Close.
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
            ServiceLocator.Default.ResolveType<IMessageMediator>().Unregister<int>(this, OnComplete, "SelectLanguagesComplete");
            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            if (Owner != null)
            {
                if (Owner.WindowState == WindowState.Maximized)
                {
                    Left = 0;
                    // Centring assumes a 200-pixel height: a maximized owner 1000 high gives Top
                    // 400.
                    Top = (Owner.ActualHeight - 200) / 2;
                    Width = Owner.ActualWidth;
                }
                else
                {
                    // Insets the band 1 pixel per side: owner Width 1200 gives Width 1198, and
                    // Left is shifted by 1.
                    Left = Owner.Left + 1;
                    Top = Owner.Top + ((Owner.Height - 200) / 2);
                    Width = Owner.Width - 2;   
                }
            }
            base.OnActivated(e);
        }
    }
}
