/*
 * Holds a title, a flag for multiple selection and an optional callback taking a string array,
 * which stays null unless set.
 */
using System;

namespace TelnoRen.Model.Interfaces.Messages.Recordings;

public sealed record SelectRecordingsToImportMessage()
{
	public string Title { get; set; }
	public bool AllowMultiple { get; set; }

	public Action<string[]>? AfterSelectFiles;
}
