/*
 * Holds WPF binding converters. One wraps a bound string in a HighlightContent object, whose
 * static ToHighlight and Mode are shared by every instance. The other maps a bool to a Visibility
 * value. Neither converter supports binding back.
 */
using System;
using System.Windows.Data;

namespace Win32Player
{
	public class HighlightContent
	{
		public string Content { get; set; }

		public static string ToHighlight { get; set; }

		public static HighlightContentMode Mode { get; set; }
	}

	[ValueConversion(typeof(string), typeof(HighlightContent))]
	public class HlContentConverter : IValueConverter
	{
	  public object Convert(object value, Type targetType,
	  	object parameter, System.Globalization.CultureInfo culture)
	  {
	    // A non-string value fails the cast and throws InvalidCastException, while null becomes a
	    // null Content.
	    return new HighlightContent()
	    {
	       Content=(string)value,
	    };
	  }
	  public object ConvertBack(object value, Type targetType,
	      object parameter, System.Globalization.CultureInfo culture)
	  {
	    throw new NotImplementedException();
	  }
	}

	public class BoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				bool param = System.Convert.ToBoolean(value);
				// With no ConverterParameter the mapping is inverted, so true gives Collapsed and
				// false gives Visible; any non-null parameter, whatever its value, gives the
				// direct mapping.
				if (parameter == null)
				{
					return param ? System.Windows.Visibility.Collapsed :
					  System.Windows.Visibility.Visible;
				}
				else
				{
					return param ? System.Windows.Visibility.Visible :
					  System.Windows.Visibility.Collapsed;
				}
			}
			else
			{
				// Non-bool values, null included, leave the element Visible.
				return System.Windows.Visibility.Visible;
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
