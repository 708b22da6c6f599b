// Stand-in for MahApps.Metro (MahApps.Metro.Controls.MetroWindow): the window class of all the
// program's windows. Shows its WindowCommands at the top right and its open Flyouts over the
// content (template in Themes/Generic.xaml).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A Window with a command bar (WindowCommands, drawn right-aligned above the content) and
    /// Flyouts (panels drawn over the content, docked at their Position, while IsOpen). The
    /// command bar and the flyouts are logical children of the window, so they inherit its
    /// DataContext and their x:Name elements and bindings work as anywhere in the window.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty WindowCommandsProperty = DependencyProperty.Register(
            "WindowCommands", typeof(WindowCommands), typeof(MetroWindow),
            new PropertyMetadata(null, OnWindowCommandsChanged));

        private readonly ObservableCollection<Flyout> _flyouts = new ObservableCollection<Flyout>();

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public MetroWindow()
        {
            _flyouts.CollectionChanged += OnFlyoutsChanged;
        }

        /// <summary>
        /// Commands shown at the top right of the window.
        /// </summary>
        public WindowCommands WindowCommands
        {
            get { return (WindowCommands)GetValue(WindowCommandsProperty); }
            set { SetValue(WindowCommandsProperty, value); }
        }

        /// <summary>
        /// The window's flyouts, in declaration order (XAML adds to this collection directly).
        /// </summary>
        public ObservableCollection<Flyout> Flyouts
        {
            get { return _flyouts; }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                List<object> children = new List<object>();
                IEnumerator content = base.LogicalChildren;
                if (content != null)
                {
                    while (content.MoveNext())
                    {
                        children.Add(content.Current);
                    }
                }
                if (WindowCommands != null)
                {
                    children.Add(WindowCommands);
                }
                children.AddRange(_flyouts);
                return children.GetEnumerator();
            }
        }

        private static void OnWindowCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MetroWindow window = (MetroWindow)d;
            if (e.OldValue != null)
            {
                window.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                window.AddLogicalChild(e.NewValue);
            }
        }

        /// <summary>
        /// Flyouts added (by XAML) become logical children of the window; removed ones stop being.
        /// </summary>
        private void OnFlyoutsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Flyout flyout in e.OldItems)
                {
                    RemoveLogicalChild(flyout);
                }
            }
            if (e.NewItems != null)
            {
                foreach (Flyout flyout in e.NewItems)
                {
                    AddLogicalChild(flyout);
                }
            }
        }
    }
}
