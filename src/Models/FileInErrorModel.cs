/*
 * Holds one failed file's name, path and error text as Catel registered properties. Instances go
 * into the FilesInError list of ErrorsListModel, which the errors dialog shows.
 */
using System;
using Catel.Data;


namespace RalleVan.Models
{
    /// <summary>
    /// One failed file: its name, path and the translated error text.
    /// </summary>
    [Serializable]
    public class FileInErrorModel : Catel.Data.ModelBase
    {
        public FileInErrorModel()
        {
        }

        /// <summary>
        /// Used by deserialization: the base restores the registered values from info.
        /// </summary>
        protected FileInErrorModel(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public string FileName
        {
            get { return GetValue<string>(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public static readonly PropertyData FileNameProperty = RegisterProperty("FileName", typeof(string));

        public string FilePath
        {
            get { return GetValue<string>(FilePathProperty); }
            set { SetValue(FilePathProperty, value); }
        }

        public static readonly PropertyData FilePathProperty = RegisterProperty("FilePath", typeof(string));

        public string Error
        {
            get { return GetValue<string>(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        /// <summary>
        /// Registered under "Error", the same name as the property, so change notifications carry
        /// that name.
        /// </summary>
        public static readonly PropertyData ErrorProperty = RegisterProperty("Error", typeof(string));
    }
}
