/*
 * Shows a title and a value in two labels from its markup, exposed as the string dependency
 * properties TitleContent and ValueContent so they can be set or bound in XAML. Each property's
 * change callback copies the new value into its label, and both properties default to an empty
 * string.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
	public partial class LaunchMonitorLabel : UserControl
	{

		#region Fields (2) 

		public static readonly DependencyProperty TitleContentProperty = DependencyProperty.Register("TitleContent", typeof (string),
																			typeof (LaunchMonitorLabel),
																			new PropertyMetadata(string.Empty,
																			                     UpdateTitle));

		public static readonly DependencyProperty ValueContentProperty = DependencyProperty.Register("ValueContent", typeof (string),
																			typeof (LaunchMonitorLabel),
																			new PropertyMetadata(string.Empty,
																			                     UpdateValue));

		#endregion Fields 

		#region Constructors (1) 

		public LaunchMonitorLabel()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		#endregion Constructors 

		#region Properties (2) 

		public string ValueContent
		{
			get { return GetValue(ValueContentProperty) as string; }
			set { SetValue(ValueContentProperty, value); }
		}

		public string TitleContent
		{
			get { return GetValue(TitleContentProperty) as string; }
			set { SetValue(TitleContentProperty, value); }
		}

		#endregion Properties 

		/// <summary>
		/// Runs for the instance d whose TitleContent changed. It does not run for the empty
		/// default, so the label keeps its markup content until a value is set.
		/// </summary>
		private static void UpdateTitle(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as LaunchMonitorLabel).TitleLabel.Content = e.NewValue as string;
		}

		private static void UpdateValue(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as LaunchMonitorLabel).ValueLabel.Content = e.NewValue as string;
		}

	}
}
