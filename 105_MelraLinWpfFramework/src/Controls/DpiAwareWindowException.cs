/*
 * Exception type that carries a message together with the exception that caused it.
 */
using System;

namespace MelraLin.WpfFramework.Controls;

public sealed class DpiAwareWindowException(string message, Exception exception) : Exception(message, exception);
