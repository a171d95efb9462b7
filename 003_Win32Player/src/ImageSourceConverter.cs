/*
 * Converts a bound path string into a BitmapImage for WPF image binding. Any failure, such as a
 * null value, a malformed or relative URI, or an image that cannot load, yields an empty
 * BitmapImage instead of an exception.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace Win32Player
{
	/// <summary>
	/// 释放图像文件资源的转换类
	/// </summary>
	public sealed class ImageSourceConverter : IValueConverter
	{
		/// <param name="value">资源路径</param>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return new BitmapImage(new Uri((string)value));
			}
			catch
			{
				return new BitmapImage();
			}
		}


		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
