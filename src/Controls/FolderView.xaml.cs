/*
 * Hosts a folder view whose view model type is fixed to FolderViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

using ElretraUltrasyncLib;
using Catel.Windows;
using Catel.Windows.Controls;
using Catel.MVVM;
using Catel.MVVM.Views;
using Catel.Data;
using System.Windows.Markup;
using RalleVan.ViewModels;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for FolderView.xaml
    /// </summary>
    public partial class FolderView : Catel.Windows.Controls.UserControl
    {
        public FolderView()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Catel calls this to learn which view model type to create for this control.
        /// </summary>
        protected override Type GetViewModelType()
        {
            return typeof(FolderViewModel);
        }
    } //*Class
} //*NameSpace
