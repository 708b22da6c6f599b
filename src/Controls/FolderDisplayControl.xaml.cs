/*
 * Holds the display data for one folder and raises PropertyChanged after every assignment, so the
 * control's XAML bindings refresh. The data covers its name, its size, two text fields, an image
 * and a visibility value. Each setter stores its value in an underscore field and passes a lambda
 * naming itself to NotifyPropertyChanged. That method reads the member name from the expression
 * tree and has OnPropertyChanged raise the event. Values are not compared, so assigning an
 * unchanged value still raises the event.
 */
using System;

using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace RalleVan.Controls
{
    public partial class FolderDisplayControl : UserControl, INotifyPropertyChanged
    {
        private string _folderName;
        private UInt64 _folderSize;
        private string _sizeInfo;
        private bool _bDoProgress;
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so the graphic counts as visible until
        /// ShowGraphic is assigned.
        /// </summary>
        private Visibility _showGraphic;
        private Uri _imageUri;
        private string _filesInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderDisplayControl"/> class.
        /// </summary>
        public FolderDisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the existing folder.
        /// </summary>
        /// <value>
        /// The Folder name.
        /// </value>
        public string FolderName
        {
            get
            {
                return _folderName;
            }
            set
            {
                _folderName = value;
                this.NotifyPropertyChanged(() => FolderName);
            }
        }

        /// <summary>
        /// Nothing derives SizeInfo from this value; the two are set separately.
        /// </summary>
        public UInt64 FolderSize
        {
            get
            {
                return _folderSize;
            }
            set
            {
                _folderSize = value;
                this.NotifyPropertyChanged(() => FolderSize);
            }
        }

        public string SizeInfo
        {
            get
            {
                return _sizeInfo;
            }
            set
            {
                _sizeInfo = value;
                this.NotifyPropertyChanged(() => SizeInfo);
            }
        }

        public bool bDoProgress
        {
            get
            {
                return _bDoProgress;
            }
            set
            {
                _bDoProgress = value;
                // The event carries the public name bDoProgress, leading b included, and bindings
                // must match that spelling.
                this.NotifyPropertyChanged(() => bDoProgress);
            }
        }

        public Visibility ShowGraphic
        {
            get
            {
                return _showGraphic;
            }
            set
            {
                _showGraphic = value;
                this.NotifyPropertyChanged(() => ShowGraphic);
            }
        }

        public Uri ImageUri
        {
            get
            {
                return _imageUri;
            }
            set
            {
                _imageUri = value;
                this.NotifyPropertyChanged(() => ImageUri);
            }
        }

        public string FilesInfo
        {
            get
            {
                return _filesInfo;
            }
            set
            {
                _filesInfo = value;
                this.NotifyPropertyChanged(() => FilesInfo);
            }
        }

        /// <summary>
        /// Unlike OnPropertyChanged, this method is public, so outside code can raise the event for
        /// any property named by a member-access lambda; any other lambda body makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            var lambda = (LambdaExpression)property;
            MemberExpression memberExpression;
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }

            // Member.Name is the declared name, so the event string stays in step with the
            // property if it is renamed.
            OnPropertyChanged(memberExpression.Member.Name);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, and raising is skipped then.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
   
    }
}
