/*
 * Keeps in-memory, observable copies of the signed-in user's online recordings and inbox messages,
 * backed by per-user entries in a key-value store. A subscription to the login model's
 * profile-change event drives this: a non-null profile records the user ID and starts store reads
 * that fill both lists, and a null profile clears them. The insert methods write to the store
 * first and replace the matching list once the write completes. Removing a recording rewrites the
 * stored list without it. `_currentOnlineUserID` lets late reads be discarded, and `_cd` holds
 * every subscription until Dispose.
 */
using TelnoRen.Model.Online;
using TelnoRen.Utilities;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.ObvaNex.Dto;
using MotionCatalyst.Logging;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace TelnoRen.Model.Persistence.Cache
{
    public sealed class OnlineCacheModel : IDisposable
    {
        private readonly IKeyValueStore _store;
        private readonly SourceList<RecordingDto> _internalOnlineRecordingsCache;
        private readonly SourceList<CacheableInboxMessage> _internalInboxMessagesCache;
        private readonly DisposableGroup _cd;
        /// <summary>
        /// Set to 0 on sign-out. Read callbacks compare the user ID they captured against this
        /// value before they touch a list.
        /// </summary>
        private int _currentOnlineUserID;
        private bool _isDisposed;

        public OnlineCacheModel(TelnoRenOnlineModel onlineModel, IKeyValueStore store)
        {
            ArgumentNullException.ThrowIfNull(store);
            _store = store;
            _internalOnlineRecordingsCache = new();
            _internalInboxMessagesCache = new();
            // The login subscription is the first member of `_cd`, so disposing `_cd` also stops
            // the profile-change handling.
            _cd = new
            (
                // Login State
                Observable.FromEvent<UserProfileDto>
                (
                    h => onlineModel.LoginModel.UserProfileChanged += h,
                    h => onlineModel.LoginModel.UserProfileChanged -= h
                ).Subscribe(dto =>
                {
                    if (dto is not null)
                    {
                        _currentOnlineUserID = dto.UserId;
                        // Each sign-in adds new subscriptions to _cd that are only released on
                        // Dispose; a late read for an earlier user is dropped when it arrives.
                        GetCacheForOnlineRecordings(dto.UserId);
                        GetCacheForInboxMessages(dto.UserId);
                    }
                    else
                    {
                        // Sign-out empties only the in-memory lists; the stored per-user entries
                        // stay for the next sign-in. No user is current, so a pending read is
                        // dropped.
                        _currentOnlineUserID = 0;
                        _internalOnlineRecordingsCache.Clear();
                        _internalInboxMessagesCache.Clear();
                    }
                })
            );
        }

        /// <summary>
        /// Consumers get a read-only view. Changes reach the list only through the methods of this
        /// class.
        /// </summary>
        public IObservableList<CacheableInboxMessage> InboxMessagesCache => _internalInboxMessagesCache.AsObservableList();

        public IObservableList<RecordingDto> OnlineRecordingsCache => _internalOnlineRecordingsCache.AsObservableList();

        // Get Cache Results and populate local collection
        private void GetCacheForOnlineRecordings(int onlineUserID)
        {
            // For user 42 this key is "42 - Recordings". The inbox key for the same user differs
            // only in its suffix.
            var key = GetRecordingsCacheKeyFromUserID(onlineUserID);
            try
            {
                // The read is asynchronous. Catch turns any error the read signals into an empty
                // list, so the in-memory list is cleared rather than keeping another user's items.
                // The try/catch around this only sees exceptions thrown while the subscription is
                // being set up.
                _cd.Add(_store.GetObject<List<RecordingDto>>(key)
                .Catch(Observable.Return(new List<RecordingDto>()))
                .Subscribe(dtos =>
                    {
                        // Suppose user 5 signs out and user 7 signs in before user 5's read
                        // returns. The captured 5 no longer matches the current ID, so that result
                        // is ignored.
                        if (onlineUserID != _currentOnlineUserID) return;
                        _internalOnlineRecordingsCache.Edit(list =>
                        {
                            list.Clear();
                            list.AddRange(dtos);
                        });
                    }
                ));
            }
            catch (KeyNotFoundException)
            {
                Log.Model.Info($"No cache exists for online recordings for user: {onlineUserID}");
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Unable to GetCacheForOnlineRecordings");
            }
        }

        public async Task InsertOnlineRecordingsToCacheAsync(List<RecordingDto> dtos, int onlineUserID, CancellationToken ct)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            ct.ThrowIfCancellationRequested();
            // ToTask(ct) lets the caller stop waiting. If the token fires during the write, the
            // await throws and the in-memory list is left unchanged.
            await _store.InsertObject(GetRecordingsCacheKeyFromUserID(onlineUserID), dtos).ToTask(ct);
            ct.ThrowIfCancellationRequested();
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            // The checks above ensure a cancelled call or a disposed model never edits the list.
            // The list is replaced wholesale, not merged.
            _internalOnlineRecordingsCache.Edit(list =>
            {
                list.Clear();
                list.AddRange(dtos);
            });
        }

        private void GetCacheForInboxMessages(int onlineUserID)
        {
            var key = GetInboxCacheKeyFromUserID(onlineUserID);
            try
            {
                // Same flow as the recordings read: an error becomes an empty list, and the
                // user-ID check below drops results that arrive after the user changed.
                _cd.Add(_store.GetObject<List<CacheableInboxMessage>>(key)
                .Catch(Observable.Return(new List<CacheableInboxMessage>()))
                .Subscribe(dtos =>
                {
                    if (onlineUserID != _currentOnlineUserID) return;
                    _internalInboxMessagesCache.Edit(list =>
                    {
                        list.Clear();
                        list.AddRange(dtos);
                    });
                }
                ));
            }
            catch (KeyNotFoundException)
            {
                Log.Model.Info($"No cache exists for inbox messages for user: {onlineUserID}");
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Unable to GetCacheForInboxMessages");
            }
        }

        /// <summary>
        /// Unlike the recordings insert, this method takes no token and has no disposal check. A
        /// failure in the write or the list edit is logged rather than thrown, so callers cannot
        /// tell whether the update succeeded.
        /// </summary>
        public async Task InsertInboxMessagesToCacheAsync(List<CacheableInboxMessage> messages, int onlineUserID)
        {
            try
            {
                await _store.InsertObject(GetInboxCacheKeyFromUserID(onlineUserID), messages);
                _internalInboxMessagesCache.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(messages);
                });
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Unable to insert inbox messages to cache");
            }
        }

        /// <summary>
        /// The user ID is formatted with its default string form; user 3 gives "3 - Recordings".
        /// </summary>
        private string GetRecordingsCacheKeyFromUserID(int userID) => $"{userID} - Recordings";

        private string GetInboxCacheKeyFromUserID(int userID) => $"{userID} - Inbox";

        public void RemoveRecordingFromCache(int recordingID)
        {
            // The lookup uses the in-memory list only. If that list was never loaded or lacks the
            // ID, nothing is written and only a warning is logged.
            var recordingToRemove = _internalOnlineRecordingsCache.Items.FirstOrDefault(r => r.Id == recordingID);
            if(recordingToRemove is not null)
            {
                try
                {
                    // ToList takes a snapshot, so the same filtered list is both stored and later
                    // put in memory, even if the cache changes while the write is pending.
                    IEnumerable<RecordingDto> recordingDtos = _internalOnlineRecordingsCache.Items.Where(r => r.Id != recordingID).ToList();
                    // Uses the signed-in user's ID, which sign-out resets to 0.
                    _cd.Add(_store.InsertObject(GetRecordingsCacheKeyFromUserID(_currentOnlineUserID), recordingDtos)
                        .Subscribe(_ =>
                        {
                            // The in-memory list changes only after the store write signals
                            // success; a failed write is logged by the error handler below.
                            _internalOnlineRecordingsCache.Edit(list =>
                            {
                                list.Clear();
                                list.AddRange(recordingDtos);
                            });
                        },
                        ex => Log.Model.Error(ex, $"Unable to remove recording with id: {recordingID} from cache"))
                    );

                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, $"Unable to remove recording with id: {recordingID} from cache");
                }
            }
            else
            {
                Log.Model.Warn($"No recording that matches id:{recordingID} was found in cache");
            }
        }

        public void Dispose()
        {
            // A second call returns at once without touching the members.
            if (_isDisposed) return;
            try
            {
                _internalInboxMessagesCache.Dispose();
                _internalOnlineRecordingsCache.Dispose();
                _cd.Dispose();
            }
            finally
            {
                // The flag is set in finally, so the model counts as disposed even if disposing a
                // member throws. The insert method then refuses further use.
                _isDisposed = true;
            }
        }
    }

}
