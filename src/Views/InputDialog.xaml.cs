/*
 * Collects a line of text under a message in a window that raises PropertyChanged for both
 * properties, so bindings see values set from code. The button accepts the input by setting
 * DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace RalleVan.Views
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        private string message;
        private string inputText;
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }
        public string InputText
        {
            get { return inputText; }
            set
            {
                inputText = value;
                OnPropertyChanged("InputText");
            }
        }

        public InputDialog()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only valid when the window is shown with ShowDialog, which then closes it and
            // returns true to the caller.
            this.DialogResult = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
