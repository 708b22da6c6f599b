using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using RalleVan.Models;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// MainWindowViewModel
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {

        /// <summary>
        /// Initializes a new instance of the ViewModel class.
        /// </summary>
        public MainWindowViewModel()
            : base(true,false,false)
        {

        }

        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <value>The title.</value>
        public override string Title 
        { 
            // A fixed placeholder title; nothing in the class sets it.
            get { return "View model title"; } 
        }
    }
}
