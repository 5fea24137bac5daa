/*
 * Exposes three bindable dependency properties on a palette control whose layout is defined in
 * XAML: the chosen colour and the column and row counts. Each one is registered through a helper
 * that takes a lambda naming the CLR wrapper property. All three bind two-way by default, so a
 * binding that names no mode writes values set by the control back to its source.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.UserControls
{
    public sealed partial class ColorPaletteControl
    {
        #region Static DependencyProperties
        public static readonly DependencyProperty ColorPickedProperty =
            For<ColorPaletteControl>.Register(v => v.ColorPicked, default, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

        public static readonly DependencyProperty ColumnsProperty =
            For<ColorPaletteControl>.Register(v => v.Columns, 1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

        public static readonly DependencyProperty RowsProperty =
            For<ColorPaletteControl>.Register(v => v.Rows, 8, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

        #endregion

        #region Properties

        /// <summary>
        /// The wrappers below only forward to GetValue/SetValue; WPF bindings and XAML set the
        /// dependency property directly and skip these setters, so extra logic placed in them would
        /// not run.
        /// </summary>
        public Color ColorPicked
        {
            get => (Color)GetValue(ColorPickedProperty);
            set => SetValue(ColorPickedProperty, value);
        }

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public int Rows
        {
            get => (int)GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        #endregion

        public ColorPaletteControl()
        {
            InitializeComponent();
        }
    }
}
