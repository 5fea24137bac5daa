/*
 * A ComboBox that adds two bindable dependency properties for the selected item: a DataTemplate
 * and a DataTemplateSelector. This class only stores the values, so any use of them comes from
 * templates or styles that bind to them.
 */
using MelraLin.WpfFramework.Helpers;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class DetailedComboBox : ComboBox
    {
        public DetailedComboBox()
        {
        }

        [Bindable(true)]
        [Category( "Miscellaneous" )]
        public DataTemplate SelectedItemTemplate
        {
            // These accessors only call GetValue and SetValue. WPF bindings and styles set the
            // dependency property directly and skip the accessors, so logic added here would not
            // always run.
            get => (DataTemplate)GetValue( SelectedItemTemplateProperty );
            set => SetValue( SelectedItemTemplateProperty, value );
        }

        [Bindable(true)]
        [Category( "Miscellaneous" )]
        public DataTemplateSelector SelectedItemTemplateSelector
        {
            get => (DataTemplateSelector)GetValue( SelectedItemTemplateSelectorProperty );
            set => SetValue( SelectedItemTemplateSelectorProperty, value );
        }

        /// <summary>
        /// The For helper gets a lambda naming the wrapper property instead of a string name.
        /// </summary>
        public static readonly DependencyProperty SelectedItemTemplateProperty = For<DetailedComboBox>.Register( v => v.SelectedItemTemplate, null );
        public static readonly DependencyProperty SelectedItemTemplateSelectorProperty = For<DetailedComboBox>.Register( v => v.SelectedItemTemplateSelector, null );
    }


}
