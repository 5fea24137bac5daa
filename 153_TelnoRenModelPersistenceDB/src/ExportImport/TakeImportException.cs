/*
 * Exception subclass carrying a message and, optionally, the exception that caused it.
 */
using System;

namespace TelnoRen.Model.Persistence.DB.ExportImport
{
	public class TakeImportException : Exception
	{
		/// <summary>
		/// Passes e to the base constructor, which exposes it as InnerException.
		/// </summary>
		public TakeImportException(string message, Exception e) : base(message, e) { }
		public TakeImportException(string message) : base(message) { }
	}
}
