using System;
using System.IO;
using ReactiveUI;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// One failed item of an import or export run, as listed in the error report. A take-import
    /// failure names its file and carries a message for the user; for any other failure the file is
    /// unknown and the exception's message is shown.
    /// </summary>
    public sealed class ImportExportErrorVM : ReactiveObject, IImportExportErrorVM
    {
        private string _filename;
        private string _humanizedExplanation;

        public ImportExportErrorVM(Exception exception)
        {
            ArgumentNullException.ThrowIfNull(exception);
            var takeImportException = exception as TakeImportException;
            _filename = string.IsNullOrEmpty(takeImportException?.Path) ? null : Path.GetFileName(takeImportException.Path);
            _humanizedExplanation = takeImportException?.HumanizedExplanation ?? exception.Message;
        }

        public string Filename
        {
            get => _filename;
            set => this.RaiseAndSetIfChanged(ref _filename, value);
        }

        public string HumanizedExplanation
        {
            get => _humanizedExplanation;
            set => this.RaiseAndSetIfChanged(ref _humanizedExplanation, value);
        }
    }
}
