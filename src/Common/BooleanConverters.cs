using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace RalleVan.Common
{
	/// <summary>
	/// Provides a value converter to convert boolean values into visibility states.
	/// </summary>
	public sealed class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo language)
		{
			// Only a boxed true gives Visible; false, null or any other type gives Collapsed.
			return (value is bool && ((bool)value) == true) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
		{
			// Only Visible maps back to true; Hidden and Collapsed both give false.
			return (value is Visibility) && ((Visibility)value == Visibility.Visible);
		}
	}


	/// <summary>
	/// Provides a value converter to provide the negation of boolean values.
	/// </summary>
	public sealed class BooleanNegationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo language)
		{
			// Anything that is not a boxed true, null included, becomes true, so a missing value
			// reads as true.
			return (value is bool && ((bool)value) == true) ? false : true;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
		{
			// The same rule applies in both directions, so one converter serves two-way bindings.
			return (value is bool && ((bool)value) == true) ? false : true;
		}
    } 
    //* Class

    /// <summary>
    /// A value converter that breaks into the debugger for any value passed to it.
    /// It is used to make it easy to debug WPF binding issues.  Since this converter does 
    /// not muck with the underlying values, it is safe to add to any binding, and will not
    /// impact normal operation of the application.  This converter is for diagnostic purposes and
    /// it is expected that this converter would only be added to a binding when debugging.
    /// </summary>
    public class DataBindingDebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This break fires on every value passed through the binding. With no debugger
            // attached, Debugger.Break can stop the process or ask the user to attach one.
            System.Diagnostics.Debugger.Break();

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Diagnostics.Debugger.Break();

            return value;
        }
    } //*Class

    /// Arrow enum to image converter. Image.Source takes an ImageSource: the binding does not
    /// convert what a converter returns, so a Uri would leave the image empty.
    public sealed class DirectionEnumToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            // The cast throws InvalidCastException for null or for a value that is not a
            // Directions.
            switch ((Models.FolderPairModel.Directions)value)
            {
                case Models.FolderPairModel.Directions.Bidirectional:
                    return new BitmapImage(new Uri("pack://application:,,,/Assets/Biarrow.png"));
                case Models.FolderPairModel.Directions.Left:
                    return new BitmapImage(new Uri("pack://application:,,,/Assets/Ltarrow.png"));
                case Models.FolderPairModel.Directions.Right:
                    return new BitmapImage(new Uri("pack://application:,,,/Assets/Rtarrow.png"));
                // A direction with no image gives null, so the image is left empty.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            return null;
        }
    } //*Class
} //*Namespace
