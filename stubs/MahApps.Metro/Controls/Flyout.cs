// Stand-in for MahApps.Metro (MahApps.Metro.Controls.Flyout and Position): a panel that a
// MetroWindow shows over its content while IsOpen, docked at Position.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Edge of the window a flyout is docked to (the program docks both of its flyouts Right).
    /// </summary>
    public enum Position
    {
        Left,
        Right
    }

    /// <summary>
    /// Content panel shown over the MetroWindow's content while IsOpen is true, docked at
    /// Position, full height. Style in Themes/Generic.xaml.
    /// </summary>
    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Position), typeof(Flyout), new FrameworkPropertyMetadata(Position.Left));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
    }
}
