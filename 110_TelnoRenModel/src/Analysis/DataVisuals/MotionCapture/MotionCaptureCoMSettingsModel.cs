/*
 * Keeps, for the two view ports A and B, the student's gender and weight plus flags saying whether
 * each must still be entered, and saves the values a user enters for them. The constructor wires
 * system state, active-student changes, saved students, playback takes and user weights into the
 * update methods. In Capture mode only view port A shows the active student; in Playback mode each
 * view port follows its own take. Every update to the observable properties goes through Publish,
 * which runs the updates one after another. Dispose first unsubscribes, then disposes the subjects
 * once no drain is running.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.State;
using UnitsNet;
using UnitsNet.Units;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using System.Runtime.ExceptionServices;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture
{
    public sealed class MotionCaptureCoMSettingsModel : IMotionCaptureCoMSettingsModel, IDisposable
    {
        private readonly IActiveStudentService _activeStudentService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IPlaybackModel _playbackModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IUserWeightModel _userWeightModel;

        /// <summary>
        /// Holds every constructor subscription so that Dispose can end them all in one call.
        /// </summary>
        private readonly DisposableGroup _cds = new(Array.Empty<IDisposable>());
        /// <summary>
        /// Guards the queue and all four state flags below; batches themselves run outside this
        /// lock.
        /// </summary>
        private readonly object _gate = new();
        private readonly Queue<Action> _pendingBatches = new();

        private readonly ViewPortProperties _viewPortA = new();
        private readonly ViewPortProperties _viewPortB = new();
        /// <summary>
        /// True while a Publish call owns the drain loop; other callers only enqueue.
        /// </summary>
        private bool _isDraining;
        private bool _isDisposing;
        /// <summary>
        /// Set by Dispose after it has tried to unsubscribe, even if that attempt threw, so the
        /// subjects can still be disposed afterwards.
        /// </summary>
        private bool _unsubscribeAttempted;
        private bool _subjectsDisposed;
        /// <summary>
        /// Unit used by Save to read a raw weight number; until SelectedMassUnit first emits it
        /// holds the enum's default.
        /// </summary>
        private MassUnit _massUnit;

        public MotionCaptureCoMSettingsModel(
            IActiveStudentService activeStudentService,
            IPlaybackModel playbackModel,
            IUnitOfWork unitOfWork,
            ISystemStateModel systemStateModel,
            IUserWeightModel userWeightModel)
        {
            _activeStudentService = activeStudentService;
            _playbackModel = playbackModel;
            _unitOfWork = unitOfWork;
            _systemStateModel = systemStateModel;
            _userWeightModel = userWeightModel;

            // FromEvent attaches to the event only when subscribed and replays nothing, so a
            // change raised before construction is not seen.
            var studentChanged = Observable
                .FromEvent<Student>(
                    handler => _activeStudentService.ActiveStudentChanged += handler,
                    handler => _activeStudentService.ActiveStudentChanged -= handler);

            // CombineLatest emits nothing until both sources have produced a value, so
            // capture-mode data appears only after a student change; after that, each state change
            // re-applies the last student.
            _systemStateModel.SystemStateObservable
                .CombineLatest(studentChanged,
                    (state, student) => (State: state, Student: student)
                )
                .Where(res => res.State == SystemStateEnum.Capture)
                .Subscribe(res => UpdateStudentGenderCaptureMode(res.Student.Gender))
                .AddTo(_cds);

            var studentSaved = Observable
                .FromEvent<Student>(
                    handler => _unitOfWork.StudentSaved += handler,
                    handler => _unitOfWork.StudentSaved -= handler);

            // Fires only after at least one student save, then again on every later state or take
            // change, always with the most recently saved student.
            _systemStateModel.SystemStateObservable
                .CombineLatest(_playbackModel.ActivePlaybackTakeA, _playbackModel.ActivePlaybackTakeB, studentSaved,
                    (state, takeA, takeB, studentSaved) => (State: state, TakeA: takeA, TakeB: takeB, StudentSaved: studentSaved)
                )
                .Where(x => x.State == SystemStateEnum.Playback)
                .Subscribe(x => UpdateStudentDataPlaybackMode(x.TakeA, x.TakeB, x.StudentSaved))
                .AddTo(_cds);

            // Covers Playback before any student has been saved, so both view ports are filled
            // from the takes as soon as state and both takes are known.
            _systemStateModel.SystemStateObservable
                .CombineLatest(_playbackModel.ActivePlaybackTakeA, _playbackModel.ActivePlaybackTakeB,
                    (state, takeA, takeB) => (State: state, TakeA: takeA, TakeB: takeB)
                )
                .Where(x => x.State == SystemStateEnum.Playback)
                .Subscribe(x => UpdateStudentDataPlaybackModeInitial(x.TakeA, x.TakeB))
                .AddTo(_cds);

            // Weight updates run in every system state, not only in Playback.
            _userWeightModel.UserWeightA.Subscribe(weight => UpdateWeight(ViewPort.A, weight)).AddTo(_cds);
            _userWeightModel.UserWeightB.Subscribe(weight => UpdateWeight(ViewPort.B, weight)).AddTo(_cds);
            // DistinctUntilChanged skips repeats of the same unit.
            _userWeightModel.SelectedMassUnit
                .DistinctUntilChanged()
                .Subscribe(unit => _massUnit = unit)
                .AddTo(_cds);
        }

        public IObservableProperty<bool> IsGenderRequiredViewPortA => _viewPortA.IsGenderRequired;
        public IObservableProperty<bool> IsGenderRequiredViewPortB => _viewPortB.IsGenderRequired;
        public IObservableProperty<GenderEnum?> StudentGenderViewPortA => _viewPortA.Gender;
        public IObservableProperty<GenderEnum?> StudentGenderViewPortB => _viewPortB.Gender;
        public IObservableProperty<Mass?> StudentWeightViewPortA => _viewPortA.Weight;
        public IObservableProperty<Mass?> StudentWeightViewPortB => _viewPortB.Weight;

        public IObservable<bool> IsWeightRequiredViewPortA => _viewPortA.IsWeightRequired;
        public IObservable<bool> IsWeightRequiredViewPortB => _viewPortB.IsWeightRequired;

        /// <summary>
        /// Despite the name, any view port other than A or B throws ArgumentOutOfRangeException
        /// instead of returning a value.
        /// </summary>
        public IObservableProperty<GenderEnum?> TryGetStudentGenderByViewPort(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.A => StudentGenderViewPortA,
                ViewPort.B => StudentGenderViewPortB,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            };
        }

        public IObservableProperty<Mass?> TryGetStudentWeightByViewPort(ViewPort viewPort)
        {
            return viewPort switch
            {
                ViewPort.A => StudentWeightViewPortA,
                ViewPort.B => StudentWeightViewPortB,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            };
        }

        /// <summary>
        /// A null weight leaves the stored weight untouched; for example 70 with _massUnit set to
        /// kilograms is saved as a 70 kg Mass. The weight is saved before the state check, so it is
        /// kept even when the state is None or the state switch throws.
        /// </summary>
        public void Save(ViewPort viewPort, GenderEnum? studentGender, double? studentWeight)
        {
            if (studentWeight != null)
            {
                var weight = new Mass(studentWeight.Value, _massUnit);
                _userWeightModel.SaveWeightForViewPort(viewPort, weight);
            }

            switch (_systemStateModel.SystemState)
            {
                // In Capture the view port argument is ignored: the gender always belongs to the
                // active student and only the required flags are republished.
                case SystemStateEnum.Capture:
                    SaveStudentGenderCaptureMode(studentGender);
                    UpdateGenderRequiredFlagCaptureMode(studentGender);
                    break;
                case SystemStateEnum.Playback:
                    // The gender is persisted first, then republished at once for that view port.
                    SaveStudentGenderPlaybackMode(viewPort, studentGender);
                    UpdateGenderPlaybackMode(viewPort, studentGender);
                    break;
                case SystemStateEnum.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_systemStateModel.SystemState));
            }
        }

        /// <summary>
        /// View port A shows the active student and asks for a gender only when it is null; B is
        /// cleared and never asks.
        /// </summary>
        private void UpdateStudentGenderCaptureMode(GenderEnum? gender)
        {
            Publish(() =>
            {
                _viewPortA.Gender.OnNext(gender);
                _viewPortA.IsGenderRequired.OnNext(gender == null);
                _viewPortB.Gender.OnNext(null);
                _viewPortB.IsGenderRequired.OnNext(false);
            });
        }

        /// <summary>
        /// Any missing link in the chain yields null, so an empty view port gets a null gender and
        /// a null weight. The take's stored weight replaces any value published earlier by the
        /// user-weight streams.
        /// </summary>
        private void UpdateStudentDataPlaybackModeInitial(PlaybackModelTakeEntry takeA, PlaybackModelTakeEntry takeB)
        {
            var studentGenderA = takeA?.Take?.Entity.Session?.Student?.Gender;
            var studentWeightA = takeA?.Take?.Entity.UserWeight;
            UpdateGenderPlaybackMode(ViewPort.A, studentGenderA);
            UpdateWeight(ViewPort.A, studentWeightA);

            var studentGenderB = takeB?.Take?.Entity.Session?.Student?.Gender;
            var studentWeightB = takeB?.Take?.Entity.UserWeight;
            UpdateGenderPlaybackMode(ViewPort.B, studentGenderB);
            UpdateWeight(ViewPort.B, studentWeightB);
        }

        private void UpdateStudentDataPlaybackMode(PlaybackModelTakeEntry takeA, PlaybackModelTakeEntry takeB, Student updatedStudent)
        {
            // When the take's student is the student just saved, its fresh gender is used instead
            // of the one loaded with the take. With no take the lookup gives null, so that view
            // port gets a null gender.
            var studentGenderA = takeA?.Take?.Entity.Session?.Student?.Id == updatedStudent.Id
                ? updatedStudent.Gender
                : takeA?.Take?.Entity.Session?.Student?.Gender;

            UpdateGenderPlaybackMode(ViewPort.A, studentGenderA);
            UpdateWeight(ViewPort.A, takeA?.Take?.Entity.UserWeight);

            var studentGenderB = takeB?.Take?.Entity.Session?.Student?.Id == updatedStudent.Id
                ? updatedStudent.Gender
                : takeB?.Take?.Entity.Session?.Student?.Gender;

            UpdateGenderPlaybackMode(ViewPort.B, studentGenderB);
            UpdateWeight(ViewPort.B, takeB?.Take?.Entity.UserWeight);
        }

        private void SaveStudentGenderCaptureMode(GenderEnum? studentGender)
        {
            // Capture-mode saving needs an active student; the exception's parameter name is
            // "ActiveStudent".
            if (_activeStudentService.ActiveStudent == null)
            {
                throw new ArgumentNullException(nameof(_activeStudentService.ActiveStudent));
            }

            _unitOfWork.Do(db =>
            {
                var studentEntity = db.GetStudent(_activeStudentService.ActiveStudent.Id);
                // A student that no longer exists in the store is skipped without error.
                if (studentEntity == null)
                {
                    return;
                }

                studentEntity.Gender = studentGender;
                db.SaveStudent(studentEntity);
            });
        }

        private void SaveStudentGenderPlaybackMode(ViewPort viewPort, GenderEnum? studentGender)
        {
            var take = _playbackModel.TryGetTakeFromViewPort(viewPort);
            // With no take or no student on that view port nothing is persisted, though Save still
            // republishes the gender afterwards.
            if (take?.Take?.Entity.Session?.Student == null)
            {
                return;
            }

            _unitOfWork.Do(db =>
            {
                var studentEntity = db.GetStudent(take.Take.Entity.Session.Student.Id);
                if (studentEntity == null)
                {
                    return;
                }

                studentEntity.Gender = studentGender;
                db.SaveStudent(studentEntity);
            });
        }

        private void UpdateGenderRequiredFlagCaptureMode(GenderEnum? studentGender)
        {
            Publish(() =>
            {
                _viewPortA.IsGenderRequired.OnNext(studentGender == null);
                _viewPortB.IsGenderRequired.OnNext(false);
            });
        }

        private void UpdateGenderPlaybackMode(ViewPort viewPort, GenderEnum? studentGender)
        {
            // Skips the take lookup and publishing once disposal has begun.
            if (IsDisposing)
            {
                return;
            }

            var take = _playbackModel.TryGetTakeFromViewPort(viewPort);
            // The take is looked up again rather than passed in; a gender is required only when it
            // is null and the view port has a take, so an empty view port never asks.
            var isRequired = studentGender == null && take?.Take != null;
            var viewPortProperties = viewPort switch
            {
                ViewPort.A => _viewPortA,
                ViewPort.B => _viewPortB,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            };
            Publish(() =>
            {
                viewPortProperties.Gender.OnNext(studentGender);
                viewPortProperties.IsGenderRequired.OnNext(isRequired);
            });
        }

        private void UpdateWeight(ViewPort viewPort, Mass? weight)
        {
            if (IsDisposing)
            {
                return;
            }

            // Required when there is no weight or it is below the minimum. For A this holds even
            // with no take loaded.
            var isRequired = weight == null || weight.Value < PersonWeightConstants.MinimumPersonWeight;
            var viewPortProperties = viewPort switch
            {
                ViewPort.A => _viewPortA,
                ViewPort.B => _viewPortB,
                _ => throw new ArgumentOutOfRangeException(nameof(viewPort))
            };

            // View port B asks for a weight only while it has a take; with a null weight and no
            // take in B the flag is false.
            if (viewPort == ViewPort.B)
            {
                var takeB = _playbackModel.TryGetTakeFromViewPort(viewPort);
                isRequired = isRequired && takeB?.Take != null;
            }

            Publish(() =>
            {
                viewPortProperties.Weight.OnNext(weight);
                viewPortProperties.IsWeightRequired.OnNext(isRequired);
            });
        }

        /// <summary>
        /// Read under the lock so other threads see the flag that Dispose sets.
        /// </summary>
        private bool IsDisposing
        {
            get
            {
                lock (_gate)
                {
                    return _isDisposing;
                }
            }
        }

        // Runs batches one after another in a single drain. Batches arriving during an in-flight
        // drain are queued behind it, and the call returns immediately once disposal has started.
        private void Publish(Action batch)
        {
            // Only the first caller becomes the drainer. Later callers, including a batch that
            // calls Publish again through a subscriber, just enqueue and return, and their batch
            // runs afterwards on the drainer's thread.
            lock (_gate)
            {
                if (_isDisposing)
                {
                    return;
                }

                _pendingBatches.Enqueue(batch);
                if (_isDraining)
                {
                    return;
                }

                _isDraining = true;
            }

            ExceptionDispatchInfo? firstFailure = null;
            bool disposeSubjects;
            try
            {
                while (true)
                {
                    Action pendingBatch;
                    lock (_gate)
                    {
                        // On disposal the remaining batches are dropped. _isDraining is cleared
                        // before TakeSubjectDisposal so that, if Dispose ran during this drain,
                        // this drainer disposes the subjects.
                        if (_isDisposing || _pendingBatches.Count == 0)
                        {
                            _pendingBatches.Clear();
                            _isDraining = false;
                            disposeSubjects = TakeSubjectDisposal();
                            break;
                        }

                        pendingBatch = _pendingBatches.Dequeue();
                    }

                    try
                    {
                        // Runs outside the lock so subscribers reached through OnNext can call
                        // back into this class without deadlock.
                        pendingBatch();
                    }
                    catch (Exception exception) when (firstFailure == null)
                    {
                        // Keep running the remaining queued batches - bailing out here would
                        // strand the pending queue, drain-guard and pending disposal - and
                        // rethrow the first failure only once the queue is empty.
                        firstFailure = ExceptionDispatchInfo.Capture(exception);
                    }
                    catch (Exception exception)
                    {
                        // The first failure is rethrown once the queue is drained; later failures
                        // are logged rather than allowed to abandon the queue mid-drain.
                        Log.Model.Error(exception, "A CoM view-port update failed after an earlier failure in the same drain");
                    }
                }
            }
            catch (Exception exception)
            {
                // Reached when the loop itself fails, for example if logging throws. Queued
                // batches are kept unless disposing, so the next Publish call drains them first.
                bool disposeAfterFailure;
                lock (_gate)
                {
                    _isDraining = false;
                    if (_isDisposing)
                    {
                        _pendingBatches.Clear();
                    }

                    disposeAfterFailure = TakeSubjectDisposal();
                }

                if (disposeAfterFailure)
                {
                    // Passing the exception makes DisposeSubjects log its own failure instead of
                    // throwing it, so the rethrow below keeps the original error.
                    DisposeSubjects(ExceptionDispatchInfo.Capture(exception));
                }

                throw;
            }

            // Subjects are disposed outside the lock, after the last batch has run.
            if (disposeSubjects)
            {
                DisposeSubjects(firstFailure);
            }

            // Rethrows the first batch failure with its original stack trace once the queue is
            // empty.
            firstFailure?.Throw();
        }

        /// <summary>
        /// Called only while _gate is held. It returns true at most once, to whichever of Dispose
        /// or the drain end finds disposal requested and no drain running.
        /// </summary>
        private bool TakeSubjectDisposal()
        {
            // The subjects are disposed only once unsubscription was attempted and no drain is running.
            if (!_unsubscribeAttempted || _isDraining || _subjectsDisposed)
            {
                return false;
            }

            _subjectsDisposed = true;
            return true;
        }

        /// <summary>
        /// The finally makes sure B is disposed even if A throws; if both throw, B's exception
        /// replaces A's. When an earlier failure exists, a disposal exception is logged and
        /// swallowed so that the earlier one is the one thrown; otherwise it propagates.
        /// </summary>
        private void DisposeSubjects(ExceptionDispatchInfo? earlierFailure)
        {
            try
            {
                try
                {
                    _viewPortA.Dispose();
                }
                finally
                {
                    _viewPortB.Dispose();
                }
            }
            catch (Exception exception) when (earlierFailure != null)
            {
                Log.Model.Error(exception, "Failed to dispose the CoM view-port subjects after an earlier error");
            }
        }

        public void Dispose()
        {
            // A second call returns at once; setting the flag first stops Publish and the update
            // methods from starting new work.
            lock (_gate)
            {
                if (_isDisposing)
                {
                    return;
                }

                _isDisposing = true;
            }

            ExceptionDispatchInfo? disposalFailure = null;
            try
            {
                // Ends all subscriptions; a failure is kept so the subjects are still handled
                // before it is rethrown.
                _cds.Dispose();
            }
            catch (Exception exception)
            {
                disposalFailure = ExceptionDispatchInfo.Capture(exception);
            }

            bool disposeSubjects;
            lock (_gate)
            {
                _unsubscribeAttempted = true;
                // If a drain is running this returns false and the drainer disposes the subjects
                // when it finishes.
                disposeSubjects = TakeSubjectDisposal();
            }

            if (disposeSubjects)
            {
                DisposeSubjects(disposalFailure);
            }

            // Rethrows the unsubscribe failure only after the subjects have been dealt with.
            disposalFailure?.Throw();
        }

        /// <summary>
        /// One set of subjects per view port. They start as no gender, no weight and nothing
        /// required, and are disposed in declaration order.
        /// </summary>
        private sealed class ViewPortProperties : IDisposable
        {
            public void Dispose()
            {
                Gender.Dispose();
                IsGenderRequired.Dispose();
                Weight.Dispose();
                IsWeightRequired.Dispose();
            }

            public ObservableProperty<GenderEnum?> Gender { get; } = new(null);

            /// <summary>
            /// True when the gender must be provided
            /// </summary>
            public ObservableProperty<bool> IsGenderRequired { get; } = new(false);

            public ObservableProperty<Mass?> Weight { get; } = new(null);

            /// <summary>
            /// True when the weight must be provided
            /// </summary>
            public ObservableProperty<bool> IsWeightRequired { get; } = new(false);
        }
    }
}
