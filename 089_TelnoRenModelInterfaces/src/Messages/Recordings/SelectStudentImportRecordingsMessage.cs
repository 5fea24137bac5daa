/*
 * Carries a nullable-int callback, redeclared as a settable property so it can be replaced after
 * construction.
 */
using System;

namespace TelnoRen.Model.Interfaces.Messages.Recordings;

public sealed record SelectStudentImportRecordingsMessage(
	Action<int?> StudentSelectedAction )
{
	public Action<int?> StudentSelectedAction { get; set; } = StudentSelectedAction;
}
