/*
 * Forces pending WPF rendering by synchronously invoking an empty delegate at Render priority on
 * the element's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Win32Player
{
	public static class ExtensionMethods
	{
		private static Action EmptyDelegate = delegate() { };

		public static void Refresh(this UIElement uiElement)
		{
			uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
		}
	}
}
