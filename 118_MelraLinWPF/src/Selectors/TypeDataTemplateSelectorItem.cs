/*
 * Pairs a type with the template TypeDataTemplateSelector returns for items matching it.
 */
using System;
using System.Windows;

namespace MelraLin.WPF.Selectors
{
    public class TypeDataTemplateSelectorItem
    {
        public Type TargetType { get; set; }
        public DataTemplate Template { get; set; }
    }
}
