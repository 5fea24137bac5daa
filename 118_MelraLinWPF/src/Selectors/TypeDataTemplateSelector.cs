/*
 * Picks a DataTemplate from the runtime type of the bound item. Entries in SelectorItems, which
 * can be written as XAML child content, are checked in order. The first entry whose TargetType
 * matches returns its template; otherwise DefaultTemplate is returned.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MelraLin.WPF.Selectors
{
    [ContentProperty(nameof(SelectorItems))]
    public class TypeDataTemplateSelector : DataTemplateSelector
    {
        public Collection<TypeDataTemplateSelectorItem> SelectorItems { get; } =
            new Collection<TypeDataTemplateSelectorItem>();

        /// <summary>
        /// Also match an item whose type implements the target interface when there is no exact match.
        /// </summary>
        public bool MatchInterface = true;
        /// <summary>
        /// This is off by default, so a derived class matches only by exact type or through the
        /// interface rule.
        /// </summary>
        public bool MatchSubclass;
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && SelectorItems != null)
            {
                foreach (TypeDataTemplateSelectorItem selectorItem in SelectorItems)
                {
                    Type itemType = item.GetType();

                    bool interfaceType = selectorItem.TargetType.IsInterface;
                    Type interfaceFilterResult = itemType.GetInterface(selectorItem.TargetType.FullName);
                    bool classBase = itemType.IsSubclassOf(selectorItem.TargetType);

                    // List order decides: an earlier entry that matches by interface or subclass
                    // wins over a later exact match.
                    if (itemType.Equals(selectorItem.TargetType) ||
                        MatchInterface & interfaceType && interfaceFilterResult != null ||
                        MatchSubclass && classBase)
                    {
                        return selectorItem.Template;
                    }
                }
            }

            // Reached for a null item or when no entry matches.
            return DefaultTemplate;
        }
    }
}
