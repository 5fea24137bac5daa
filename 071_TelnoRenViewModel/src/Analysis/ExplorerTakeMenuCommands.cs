using System;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// The session-level actions of a take's context menu in the explorer. The factory that builds
    /// the take view models binds them to the take's own student and group session, so one instance
    /// can be shared by every take of a session.
    /// </summary>
    public sealed class ExplorerTakeMenuCommands
    {
        private readonly Action _addSessionToExportListAction;
        private readonly Action<int?, int?> _deleteSessionAction;
        private readonly Action _addSessionToStackAction;

        public ExplorerTakeMenuCommands(
            Action addSessionToExportListAction,
            Action<ITakeVM> addTakeToExportListAction,
            Action<int?, int?> deleteSessionAction,
            Action addSessionToStackAction)
        {
            _addSessionToExportListAction = addSessionToExportListAction ?? throw new ArgumentNullException(nameof(addSessionToExportListAction));
            ArgumentNullException.ThrowIfNull(addTakeToExportListAction);
            _deleteSessionAction = deleteSessionAction ?? throw new ArgumentNullException(nameof(deleteSessionAction));
            _addSessionToStackAction = addSessionToStackAction ?? throw new ArgumentNullException(nameof(addSessionToStackAction));
        }

        /// <summary>
        /// Adds the session the take belongs to to the export list.
        /// </summary>
        public void AddParentSessionToExportList() => _addSessionToExportListAction();

        public void DeleteSession(int? studentSessionId, int? groupSessionId) => _deleteSessionAction(studentSessionId, groupSessionId);

        /// <summary>
        /// Adds every take of the session the take belongs to to the stack.
        /// </summary>
        public void AddParentSessionToStack() => _addSessionToStackAction();
    }
}
