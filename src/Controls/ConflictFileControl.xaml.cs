/*
 * Holds the display data for one file in a conflict and raises PropertyChanged after every
 * assignment, so bindings in the control's XAML can refresh. Each setter stores its value in a
 * private field, then passes a lambda naming itself to NotifyPropertyChanged. That method takes
 * the member name from the lambda's expression tree and hands it to OnPropertyChanged, which
 * raises the event. Setters raise the event even when the new value equals the old one.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for ConflictFileControl.xaml
    /// </summary>
    public partial class ConflictFileControl : UserControl, INotifyPropertyChanged
    {
        private string fileName = null;
        private UInt64 fileSize = 0;
        private string filePath;
        /// <summary>
        /// Stays DateTime.MinValue, the default, until DateInfo is first assigned.
        /// </summary>
        private DateTime dateInfo;
        private Uri thumbnailImage;
        private bool bIsLocal;

        public ConflictFileControl()
        {
            InitializeComponent();
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                // The lambda is never run; only its expression tree is read, so the event name
                // comes from the property itself and follows a rename.
                this.NotifyPropertyChanged(() => FileName);
            }
        }

        public UInt64 FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
                this.NotifyPropertyChanged(() => FileSize);
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
                this.NotifyPropertyChanged(() => FilePath);
            }
        }

        public Uri ThumbnailImage
        {
            get
            {
                return thumbnailImage;
            }
            set
            {
                thumbnailImage = value;
                this.NotifyPropertyChanged(() => ThumbnailImage);
            }
        }

        public bool IsLocal
        {
            get
            {
                return bIsLocal;
            }
            set
            {
                bIsLocal = value;
                this.NotifyPropertyChanged(() => IsLocal);
            }
        }

        public DateTime DateInfo
        {
            get
            {
                return dateInfo;
            }
            set
            {
                dateInfo = value;
                this.NotifyPropertyChanged(() => DateInfo);
            }
        }
        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="property">The property.</param>
        public void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            var lambda = (LambdaExpression)property;
            MemberExpression memberExpression;
            // A Convert node wraps the member access when the lambda's body must be converted to
            // TProperty, for example a value-type property boxed as object; its Operand is the
            // member access itself.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                // Any body that is not a member access, such as a method call, makes this cast
                // throw InvalidCastException.
                memberExpression = (MemberExpression)lambda.Body;
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
