/*
 * Try-pattern contract that reports whether TryMatch found a DataTemplate for an item.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Selectors;

public interface IGenericDataTemplateMatcher
{
    bool TryMatch(object item, out DataTemplate dataTemplate);
}
