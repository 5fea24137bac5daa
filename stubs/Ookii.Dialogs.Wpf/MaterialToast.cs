// Stand-in for the material toast control: a plain WPF toast shown inside a host Border for a set time.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Ookii.Dialogs.Wpf;

/// <summary>Where in its host the toast appears.</summary>
public enum MaterialToastLocationEnum
{
	BottomCenter,
}

/// <summary>
/// A short message with an accent strip and an optional close button. ShowToast puts it into the host
/// Border (replacing a toast still shown there) and takes it out again after DisplayTime.
/// </summary>
public class MaterialToast : ContentControl
{
	public static readonly DependencyProperty MaterialAccentBrushProperty = DependencyProperty.Register(
		nameof(MaterialAccentBrush), typeof(Brush), typeof(MaterialToast), new PropertyMetadata(null));

	public static readonly DependencyProperty IsCloseButtonVisibleProperty = DependencyProperty.Register(
		nameof(IsCloseButtonVisible), typeof(bool), typeof(MaterialToast), new PropertyMetadata(true));

	public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
		nameof(CornerRadius), typeof(CornerRadius), typeof(MaterialToast), new PropertyMetadata(default(CornerRadius)));

	private readonly Border _host;
	private DispatcherTimer _timer;

	public MaterialToast(Border host, MaterialToastLocationEnum location)
	{
		_host = host;
		Template = CreateTemplate();
		Padding = new Thickness(12, 8, 8, 8);
		Margin = new Thickness(0, 0, 0, 24);
		HorizontalAlignment = HorizontalAlignment.Center;
		VerticalAlignment = VerticalAlignment.Bottom;
		AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((_, _) => HideToast()));
		MouseLeftButtonUp += (_, _) =>
		{
			if (HideOnClick)
				HideToast();
		};
	}

	/// <summary>Brush of the strip on the toast's left edge.</summary>
	public Brush MaterialAccentBrush
	{
		get => (Brush)GetValue(MaterialAccentBrushProperty);
		set => SetValue(MaterialAccentBrushProperty, value);
	}

	/// <summary>How long the toast stays before it hides itself.</summary>
	public TimeSpan DisplayTime { get; set; } = TimeSpan.FromSeconds(3);

	/// <summary>Whether a click on the toast hides it.</summary>
	public bool HideOnClick { get; set; } = true;

	public bool IsCloseButtonVisible
	{
		get => (bool)GetValue(IsCloseButtonVisibleProperty);
		set => SetValue(IsCloseButtonVisibleProperty, value);
	}

	public CornerRadius CornerRadius
	{
		get => (CornerRadius)GetValue(CornerRadiusProperty);
		set => SetValue(CornerRadiusProperty, value);
	}

	/// <summary>Shows the toast in its host and starts the hide timer.</summary>
	public void ShowToast()
	{
		_host.Child = this;
		_timer = new DispatcherTimer { Interval = DisplayTime };
		_timer.Tick += (_, _) => HideToast();
		_timer.Start();
	}

	private void HideToast()
	{
		_timer?.Stop();
		// A newer toast may have taken the host meanwhile; only this toast is removed.
		if (ReferenceEquals(_host.Child, this))
			_host.Child = null;
	}

	private static ControlTemplate CreateTemplate()
	{
		var border = new FrameworkElementFactory(typeof(Border));
		border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
		border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
		border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
		border.SetValue(Border.CornerRadiusProperty, new TemplateBindingExtension(CornerRadiusProperty));

		var dock = new FrameworkElementFactory(typeof(DockPanel));
		border.AppendChild(dock);

		var accent = new FrameworkElementFactory(typeof(Rectangle));
		accent.SetValue(DockPanel.DockProperty, Dock.Left);
		accent.SetValue(FrameworkElement.WidthProperty, 4.0);
		accent.SetValue(Shape.FillProperty, new TemplateBindingExtension(MaterialAccentBrushProperty));
		dock.AppendChild(accent);

		var close = new FrameworkElementFactory(typeof(Button));
		close.SetValue(DockPanel.DockProperty, Dock.Right);
		close.SetValue(ContentProperty, "\u2715");
		close.SetValue(MarginProperty, new Thickness(8, 0, 0, 0));
		close.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
		close.SetValue(VisibilityProperty, new Binding(nameof(IsCloseButtonVisible))
		{
			RelativeSource = RelativeSource.TemplatedParent,
			Converter = new BooleanToVisibilityConverter(),
		});
		dock.AppendChild(close);

		var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
		presenter.SetValue(MarginProperty, new TemplateBindingExtension(PaddingProperty));
		presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
		dock.AppendChild(presenter);

		return new ControlTemplate(typeof(MaterialToast)) { VisualTree = border };
	}
}
