// Stand-in for Catel (the busy indicator behind Catel.MVVM.Services.IPleaseWaitService).
// WPF code: fields are typed object and WPF types are named only inside the *OnUIThread methods,
// so creating the service does not load WPF, and without WPF or a running Application the calls
// only trace.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Catel.MVVM.Services
{
    /// <summary>
    /// Shows a small borderless, topmost, non-modal window with the status text and a running
    /// progress bar over the main window. Show, UpdateStatus and Hide never block: off the UI thread
    /// they are queued on Application.Current.Dispatcher (in call order, ahead of normal work, so a
    /// Hide is done before a dialog the same thread shows next through Dispatcher.Invoke).
    /// Hide is idempotent.
    /// </summary>
    internal sealed class PleaseWaitService : IPleaseWaitService
    {
        // Touched on the UI thread only.
        private object _window;
        private object _statusText;

        public void Show(string status = "")
        {
            Run(() => ShowOnUIThread(status));
        }

        public void UpdateStatus(string status)
        {
            Run(() => UpdateStatusOnUIThread(status));
        }

        public void Hide()
        {
            Run(HideOnUIThread);
        }

        private static void Run(Action action)
        {
            try
            {
                RunOnUIThread(action);
            }
            catch (Exception ex)
            {
                // No WPF here (Linux), no running Application, or the UI is shutting down: the
                // indicator is only cosmetic.
                System.Diagnostics.Trace.TraceWarning("PleaseWaitService: {0}", ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunOnUIThread(Action action)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else if (!dispatcher.HasShutdownStarted)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Send, action);
            }
        }

        private void ShowOnUIThread(string status)
        {
            if (_window != null)
            {
                UpdateStatusOnUIThread(status);
                return;
            }

            TextBlock text = new TextBlock
            {
                Margin = new Thickness(0, 0, 0, 8),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 360,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            ProgressBar progress = new ProgressBar { IsIndeterminate = true, Height = 12, Width = 240 };
            StackPanel panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(progress);

            Window window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Content = new Border
                {
                    Padding = new Thickness(20),
                    BorderThickness = new Thickness(1),
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    Background = SystemColors.WindowBrush,
                    Child = panel,
                },
            };

            Window main = Application.Current.MainWindow;
            if (main != null && main.IsVisible)
            {
                // Owned by the main window: centred over it, and closed with it.
                window.Owner = main;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            _window = window;
            _statusText = text;
            SetText(text, status);
            window.Closed += (s, e) =>
            {
                if (ReferenceEquals(_window, s))
                {
                    _window = null;
                    _statusText = null;
                }
            };
            window.Show();
        }

        private void UpdateStatusOnUIThread(string status)
        {
            TextBlock text = _statusText as TextBlock;
            if (text != null)
            {
                SetText(text, status);
            }
        }

        private void HideOnUIThread()
        {
            Window window = _window as Window;
            _window = null;
            _statusText = null;
            if (window != null)
            {
                window.Close();
            }
        }

        private static void SetText(TextBlock text, string status)
        {
            text.Text = status ?? string.Empty;
            text.Visibility = string.IsNullOrEmpty(status) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
