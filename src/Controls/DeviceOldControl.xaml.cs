using System.Windows;
using System.Windows.Controls;

using ElretraUltrasyncLib;
using Catel.Windows;
using Catel.Windows.Controls;
using Catel.MVVM;
using Catel.MVVM.Views;
using Catel.Data;
using System.Windows.Markup;


namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for DeviceOldControl.xaml
    /// </summary>
    public partial class DeviceOldControl : Catel.Windows.Controls.UserControl
    {
        /// <summary>
        /// This constructor only loads the XAML; the control has no logic of its own.
        /// </summary>
        public DeviceOldControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    } //*Class
} //*Namespace
