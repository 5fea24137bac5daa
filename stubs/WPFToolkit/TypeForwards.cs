// Stand-in for WPFToolkit (the WPF Toolkit for .NET 3.5): its backport of the visual state manager (namespace System.Windows)
// is part of WPF itself since .NET 4, so this assembly forwards those types to WPF.
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: TypeForwardedTo(typeof(VisualStateManager))]
[assembly: TypeForwardedTo(typeof(VisualStateGroup))]
[assembly: TypeForwardedTo(typeof(VisualState))]
