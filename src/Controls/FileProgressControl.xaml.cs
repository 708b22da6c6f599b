/*
 * Holds the display data for one file operation, such as names, size text, progress and images,
 * and raises PropertyChanged after each assignment so the control's XAML bindings can refresh.
 * Every property except IsTransferring follows one path: the setter stores the value, then
 * NotifyPropertyChanged reads the property name from a lambda's expression tree and
 * OnPropertyChanged raises the event with it. IsTransferring differs. Its setter only stores the
 * flag, and its getter compares that flag with bTransferStarted to start or cancel the
 * BackgroundWorker. A transfer therefore begins or stops only when something reads the property
 * after it changes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace RalleVan.Controls
{
    /// <summary>
    /// Interaction logic for FileProgressControl.xaml
    /// </summary>
    public partial class FileProgressControl : UserControl,INotifyPropertyChanged
    {
        private string fileName = null;
        /// <summary>
        /// FileSize is kept apart from SizeInfo, and setting one never updates the other, so
        /// callers set both when the display text should match.
        /// </summary>
        private UInt64 fileSize = 0;
        private string sizeInfo;
        private string secondFileName;
        private string filePath;
        private bool doProgress;
        private bool showOperation;
        private bool showSecondFilename;
        private bool showSize;
        private int currentProgress;
        private Boolean isTransferring;
        // The state the last read of IsTransferring acted on.
        private Boolean bTransferStarted;
        /// <summary>
        /// WorkerSupportsCancellation must be true, because BackgroundWorker.CancelAsync throws
        /// InvalidOperationException otherwise.
        /// </summary>
        private readonly BackgroundWorker bw = new BackgroundWorker { WorkerSupportsCancellation = true };
        private Uri operationImage;
        private Uri thumbnailImage;
        private bool bIsLocal;

        public FileProgressControl()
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

        public string SizeInfo
        {
            get
            {
                return sizeInfo;
            }
            set
            {
                sizeInfo = value;
                this.NotifyPropertyChanged(() => SizeInfo);
            }
        }

        public string SecondFileName
        {
            get
            {
                return secondFileName;
            }
            set
            {
                secondFileName = value;
                this.NotifyPropertyChanged(() => SecondFileName);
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

        /// <summary>
        /// The public name keeps its leading b, which the backing field drops.
        /// PropertyChanged carries the public name, here bDoProgress, so XAML bindings must use
        /// that spelling.
        /// </summary>
        public bool bDoProgress
        {
            get
            {
               return doProgress;
            }
            set
            {
                doProgress = value;
                this.NotifyPropertyChanged(() => bDoProgress);
            }
        }

        public bool bShowOperation
        {
            get
            {
                return showOperation;
            }
            set
            {
                showOperation = value;
                this.NotifyPropertyChanged(() => bShowOperation);
            }
        }

        public bool bShowSecondFilename
        {
            get
            {
                return showSecondFilename;
            }
            set
            {
                showSecondFilename = value;
                this.NotifyPropertyChanged(() => bShowSecondFilename);
            }
        }
        public bool bShowSize
        {
            get
            {
                return showSize;
            }
            set
            {
                showSize = value;
                this.NotifyPropertyChanged(() => bShowSize);
            }
        }

        public int CurrentProgress
        {
            get
            {
                return currentProgress;
            }
            set
            {
                // No clamping happens here; any int is stored and passed on as set.
                currentProgress = value;
                this.NotifyPropertyChanged(() => CurrentProgress);
            }
        }

        public Uri OperationImage
        {
            get
            {
                return operationImage;
            }
            set
            {
                operationImage = value;
                this.NotifyPropertyChanged(() => OperationImage);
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

        /// <summary>
        /// Reading this property can start or cancel the worker, so any binding or debugger that
        /// evaluates it also changes state.
        /// </summary>
        public Boolean IsTransferring
        {
            get
            {
                // Example: after IsTransferring = true, the first read sees bPrevState false, sets
                // bTransferStarted and starts the worker, and later reads do nothing. Once the
                // value becomes false, the next read clears bTransferStarted and calls
                // CancelAsync.
                bool bPrevState = bTransferStarted;
                if (isTransferring == true && !bPrevState)
                {
                    bTransferStarted = true;
                    OnStartTransfer();
                }
                if ((isTransferring == false) && bPrevState)
                {
                    bTransferStarted = false;
                    OnCancelTransfer();
                }

                return isTransferring;
            }
            set
            {
                // Unlike the other setters, this raises no PropertyChanged, so bound readers are
                // not told to re-read it, and the start or cancel waits for the next explicit
                // read.
                isTransferring = value;
            }
        }

        private void OnStartTransfer()
        {
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy, for
            // instance when a cancelled run has not ended before the next start.
            this.bw.RunWorkerAsync();
        }

        private void OnCancelTransfer()
        {
            // CancelAsync only sets CancellationPending; the running work has to check that flag
            // and stop by itself.
            this.bw.CancelAsync();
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
            // The Convert case covers a lambda whose member access is wrapped to match TProperty.
            // Each call in this class infers TProperty from the property's own type, so those
            // calls take the else branch.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }

            OnPropertyChanged(memberExpression.Member.Name);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, and this check keeps the raise from
            // throwing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
   
    }
}
