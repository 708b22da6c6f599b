using System;
using System.Collections.ObjectModel;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// The files that failed during a sync, shown by the errors dialog.
    /// </summary>
    [Serializable]
    public class ErrorsListModel : Catel.Data.ModelBase
    {
        /// <summary>
        /// The list is created here, since callers add to it straight away.
        /// </summary>
        public ErrorsListModel()
        {
            FilesInError = new ObservableCollection<FileInErrorModel>();
        }

        /// <summary>
        /// Binary deserialization calls this protected constructor, which restores the registered
        /// values through the base class.
        /// </summary>
        protected ErrorsListModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public ObservableCollection<FileInErrorModel> FilesInError
        {
            get { return GetValue<ObservableCollection<FileInErrorModel>>(FilesInErrorProperty); }
            set { SetValue(FilesInErrorProperty, value); }
        }

        public static readonly PropertyData FilesInErrorProperty = RegisterProperty("FilesInError", typeof(ObservableCollection<FileInErrorModel>));
    }
}
