using Catel.Data;
using Catel.MVVM;

namespace RalleVan.ViewModels
{
    /// <summary>
    /// Device.Old view model.
    /// </summary>
    public class DeviceOldViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceOldViewModel" /> class.
        /// </summary>
        public DeviceOldViewModel() : base(true, false, false) // no constructor logic used, no dependency resolver used, no throw on null
        {
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets the title of the view model.
        /// </summary>
        /// <returns></returns>
        public override string Title { get { return "View model title"; } }
        #endregion
    }
}
