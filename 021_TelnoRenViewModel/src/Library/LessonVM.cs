/*
 * Wraps a lesson entity for display by copying its fields once at construction. Only Title changes
 * are written back. Each set starts a background unit-of-work call that reloads the lesson by id
 * and saves the new title. Failures are logged and never reach the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library
{
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    public sealed class LessonVM : ReactiveObject, ILessonVM
    {
        private ICommand? _deleteLessonCommand;
        private readonly bool _canUpdateTitle;
        private readonly IUnitOfWork _unitOfWork;
        private string _title;

        public int LessonID { get; }

        public string Title
        {
            get => _title;
            set
            {
                this.RaiseAndSetIfChanged(ref _title, value);
                // UpdateTitle runs on every set, including when the value did not change.
                UpdateTitle();
            }
        }

        private void UpdateTitle()
        {
            if (_canUpdateTitle)
            {
                // The save is fire-and-forget on the thread pool, so the setter returns before
                // persistence finishes. Exceptions go to the ForgetAsync handler and are logged.
                Task.Run(
                    async () =>
                    {
                        await _unitOfWork.DoAsync(
                            context =>
                            {
                                var lesson = context.GetLessonFromId(LessonID);
                                // If the lesson no longer exists, nothing is saved.
                                if (lesson is null)
                                {
                                    return;
                                }

                                // _title is read when the work runs, not when it was queued. Rapid
                                // edits may each save the latest value.
                                lesson.Title = _title;
                                context.Lessons.SaveLesson(lesson);
                            }
                        );
                    }
                ).ForgetAsync(e => Log.VM.Error(e, "Unable to update lesson title"));
            }
        }

        public DateTime CreationDate { get; }

        public string? Comment { get; set; }

        public bool Favorite { get; set; }

        public string VideoFilename { get; }

        public LessonVM(
            MelraLin.MotionCatalyst.DomainModel.Entities.Lessons.Lesson lesson,
            IUnitOfWork unitOfWork
        )
        {
            LessonID = lesson.Id;
            // This assignment runs before _canUpdateTitle is set, so loading the title does not
            // write it back.
            Title = lesson.Title ?? string.Empty;
            Comment = lesson.Comment ?? string.Empty;
            CreationDate = lesson.CreationDate;
            Favorite = lesson.Favorite;
            VideoFilename = lesson.VideoFilename ?? string.Empty;
            ThumbnailFilename = lesson.ThumbnailFilename ?? string.Empty;
            OnlineID = lesson.OnlineID;
            _unitOfWork = unitOfWork;
            _canUpdateTitle = true;
        }

        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public ICommand DeleteLessonCommand => _deleteLessonCommand ??= ReactiveCommand.Create(DeleteLesson);

        public string ThumbnailFilename { get; set; }

        public int OnlineID { get; set; }

        private void DeleteLesson()
        {
        }
    }
}
