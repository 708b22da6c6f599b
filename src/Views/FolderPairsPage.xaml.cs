/*
 * Code-behind for the folder-pairs page, which links the page to FolderPairsViewModel through
 * Catel view-model overrides.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RalleVan.ViewModels;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for FolderPairsPage.xaml
    /// </summary>
    public partial class FolderPairsPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPairsPage"/> class.
        /// </summary>
        public FolderPairsPage()
        {
            this.InitializeComponent();
        }

        private void MyDeviceView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Names FolderPairsViewModel as the view-model type for this page.
        /// </summary>
        protected override Type GetViewModelType()
        {
            return typeof(FolderPairsViewModel);
        }

        /// <summary>
        /// Returns null for any data context, so this overload names no type.
        /// </summary>
        protected override Type GetViewModelType(object dataContext)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any data context, so this overload creates no instance.
        /// </summary>
        protected override Catel.MVVM.IViewModel GetViewModelInstance(object dataContext)
        {
            return null;
        }
    }
}
