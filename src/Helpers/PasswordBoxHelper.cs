using System.Windows;
using System.Windows.Controls;

namespace RalleVan.Helpers
{
    /// <summary>
    /// PasswordBox.Password cannot be bound, so views bind this attached property instead:
    /// &lt;PasswordBox helpers:PasswordBoxHelper.BoundPassword="{Binding Password, Mode=TwoWay}"/&gt;.
    /// </summary>
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged, OnCoerceBoundPassword));

        // Set while the helper itself copies one value to the other, so neither change echoes back.
        static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        /// <summary>
        /// Runs on every value the binding delivers, even one equal to the old (null at first), so
        /// the box's edits are followed from the first binding on.
        /// </summary>
        static object OnCoerceBoundPassword(DependencyObject d, object value)
        {
            PasswordBox box = d as PasswordBox;
            if (box != null)
            {
                box.PasswordChanged -= OnPasswordChanged;
                box.PasswordChanged += OnPasswordChanged;
            }
            return value;
        }

        /// <summary>
        /// The bound value changed: copy it into the box, unless the box itself is the source.
        /// </summary>
        static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;
            if (box == null || (bool)box.GetValue(IsUpdatingProperty))
                return;
            string password = (string)e.NewValue ?? string.Empty;
            if (box.Password != password)
                box.Password = password;
        }

        /// <summary>
        /// The user typed: hand the box's text to the bound value.
        /// </summary>
        static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            box.SetValue(IsUpdatingProperty, true);
            SetBoundPassword(box, box.Password);
            box.SetValue(IsUpdatingProperty, false);
        }
    }
}
