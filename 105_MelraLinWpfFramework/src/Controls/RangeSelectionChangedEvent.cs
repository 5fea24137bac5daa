/*
 * Delegate for handlers that take a sender and RangeSelectionChangedEventArgs.
 */
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls;

public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
