/*
 * Loads the main window's components, then navigates to the device page as its first content.
 */
using System;
using System.Windows;
using RalleVan.Models;
using RalleVan.Views;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // Navigation comes after InitializeComponent so that the window's components exist
            // before the page is loaded.
            this.Navigate(new Uri("pack://application:,,,/Views/DevicePage.xaml"));
        }
    }
}
