/*
 * Code-behind for a device view that always uses MyDeviceViewModel; its mouse handler leaves
 * events unhandled so they keep routing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RalleVan.Common;
using ElretraUltrasyncLib;
using RalleVan.Models;
using Catel.Data;
using Catel.Windows;
using Catel.Windows.Controls;
using Catel.MVVM;
using RalleVan.ViewModels;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for MyDeviceView.xaml
    /// </summary>
    public partial class MyDeviceView : Catel.Windows.Controls.UserControl
    {
        public MyDeviceView()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Catel calls this to learn which view model type to create for this control.
        /// </summary>
        protected override Type GetViewModelType()
        {
            return typeof(MyDeviceViewModel);
        }


        private void Test(object sender, MouseButtonEventArgs e)
        {
            // Leaving Handled false lets the mouse event keep routing to parent elements, so
            // repeated taps still reach them.
            e.Handled = false;    // Allow tap tap tap
            MyDeviceModel md = this.DataContext as MyDeviceModel;
            DeviceModelBase dmb = md as DeviceModelBase;

            bool isDevice = (null != dmb);

        }

        private void Test(object sender, RoutedEventArgs e)
        {
        }


    } //*Class
} //*Namespace
