/*
 * Code-behind for a help dialog; clicking OK sets DialogResult to true, which closes the window
 * and makes ShowDialog return true.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Win32Player
{
	/// Interaction logic for AnalysisHelpWindow.xaml
	public partial class AnalysisHelpWindow : Window
	{
				public AnalysisHelpWindow()
		{
			this.InitializeComponent();
		}
		
				private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
