/*
 * Wraps an IDatabaseImportWorker instance so that it can be passed along as one record value.
 */
namespace TelnoRen.Model.Interfaces.Messages.Recordings;

public sealed record ProcessImportRecordingsMessage( IDatabaseImportWorker Worker );
