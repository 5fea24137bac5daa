// Stand-in for Elysium: the XAML namespace http://schemas.codeplex.com/elysium with the DialogParticipation.Register attached property.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.codeplex.com/elysium", "Elysium.Controls")]

namespace Elysium.Controls;

/// <summary>
/// Registers a window with the context object (usually its view model) that shows dialogs for it.
/// </summary>
public static class DialogParticipation
{
	public static readonly DependencyProperty RegisterProperty = DependencyProperty.RegisterAttached(
		"Register", typeof(object), typeof(DialogParticipation), new PropertyMetadata(null));

	public static void SetRegister(DependencyObject element, object context)
	{
		element.SetValue(RegisterProperty, context);
	}

	public static object GetRegister(DependencyObject element)
	{
		return element.GetValue(RegisterProperty);
	}
}
