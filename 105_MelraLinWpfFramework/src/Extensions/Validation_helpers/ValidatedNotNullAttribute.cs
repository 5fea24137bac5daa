using System;
using System.Diagnostics;

namespace MelraLin.WpfFramework.Extensions.Validation_helpers;

/// <summary>
/// Attribute used to mark a parameter as being validated by a null comparison,
/// so that code analysis treats the parameter as not null after the validating call.
/// </summary>
[Conditional("CODE_ANALYSIS")]
[AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
internal sealed class ValidatedNotNullAttribute : Attribute
{}
