/*
 * Keeps per-user in-memory lists of online recordings and inbox messages in step with a blob cache
 * keyed by user ID. A subscription to the login model's profile changes starts asynchronous reads
 * of both lists on login and clears both lists on logout. The reads share _currentOnlineUserID,
 * which lets a read that finishes after the user has changed be dropped. The insert methods and
 * RemoveRecordingFromCache write to the blob cache first and replace the in-memory list only after
 * the write succeeds. Read subscriptions and removal writes are collected in _cd and end on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Akavache;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.ObvaNex.Dto;
using MotionCatalyst.Logging;
using TelnoRen.Model.Online;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.Cache;

public sealed class OnlineCacheModel : IDisposable {
    private readonly IBlobPersistence                      _blobPersistence;
    /// <summary>
    /// Each update replaces the whole content inside one Edit call, so subscribers see a single
    /// change set for each load or write.
    /// </summary>
    private readonly SourceList<RecordingDto>              _internalOnlineRecordingsCache;
    private readonly SourceList<CacheableInboxMessage>     _internalInboxMessagesCache;
    /// <summary>
    /// Each read of these properties calls AsObservableList again and so returns a new read-only
    /// view over the source list.
    /// </summary>
    public           IObservableList<CacheableInboxMessage>     InboxMessagesCache          => _internalInboxMessagesCache.AsObservableList();
    public           IObservableList<RecordingDto> OnlineRecordingsCache        => _internalOnlineRecordingsCache.AsObservableList();

    /// <summary>
    /// Holds the profile-change subscription along with the subscriptions added later by the cache
    /// reads and by RemoveRecordingFromCache; disposing it ends them all.
    /// </summary>
    private readonly DisposableGroup                       _cd;
    /// <summary>
    /// ID of the signed-in user, or 0 when there is none. The read callbacks compare against it,
    /// and RemoveRecordingFromCache uses it to build its key.
    /// </summary>
    private          int                                   _currentOnlineUserID;
    private          bool                                  _isDisposed;

    /// <summary>
    /// Only blobPersistence is null-checked. A null onlineModel fails with NullReferenceException
    /// when Subscribe attaches the handler inside this constructor, not with ArgumentNullException.
    /// </summary>
    public OnlineCacheModel(TelnoRenOnlineModel onlineModel, IBlobPersistence blobPersistence){
        ArgumentNullException.ThrowIfNull(blobPersistence, nameof(blobPersistence));
        _blobPersistence               = blobPersistence;
        _internalOnlineRecordingsCache = new SourceList<RecordingDto>();
        _internalInboxMessagesCache    = new SourceList<CacheableInboxMessage>();

        _cd = new DisposableGroup(
        [
            Observable
               .FromEvent<UserProfileDto>(h => onlineModel.LoginModel.UserProfileChanged += h,
                                          h => onlineModel.LoginModel.UserProfileChanged -= h)
               .Subscribe(dto => {
                              // A null profile means logout. Only the in-memory lists are cleared;
                              // the blob entries remain, so the next login of the same user
                              // restores them. _currentOnlineUserID goes to 0, so a pending read
                              // is dropped.
                              if (dto != null) {
                                  // The ID is set before the reads start, so their callbacks
                                  // compare their result against this user.
                                  _currentOnlineUserID = dto.UserId;
                                  GetCacheForOnlineRecordings(dto.UserId);
                                  GetCacheForInboxMessages(dto.UserId);
                              }
                              else {
                                  _currentOnlineUserID = 0;
                                  _internalOnlineRecordingsCache.Clear();
                                  _internalInboxMessagesCache.Clear();
                              }
                          })
        ]);
    }

    private void GetCacheForOnlineRecordings(int onlineUserID){
        // For example, user 42 reads the key "42 - Recordings".
        var key = GetRecordingsCacheKeyFromUserID(onlineUserID);
        try{
            // Catch turns any error from the read, including a missing key, into an empty list, so
            // the callback still runs and empties the list. The catch blocks below see only
            // exceptions thrown while the read is being set up.
            _cd.Add(_blobPersistence.BlobCache.GetObject<List<RecordingDto>>(key)
                                    .Catch(Observable.Return(new List<RecordingDto>()))
                                    .Subscribe(dtos => {
                                                   // Drops a stale result. For example, a read for user
                                                   // 42 that finishes when _currentOnlineUserID is
                                                   // already 0 or 7 leaves the list untouched.
                                                   if (onlineUserID != _currentOnlineUserID) return;
                                                   _internalOnlineRecordingsCache.Edit(list => {
                                                                                           list.Clear();
                                                                                           list.AddRange(dtos);
                                                                                       });
                                               }));
        }
        catch(KeyNotFoundException){
            Log.Model.Info($"No cache exists for online recordings for user: {onlineUserID}");
        }
        catch(Exception ex){
            Log.Model.Warn(ex, "Unable to GetCacheForOnlineRecordings");
        }
    }

    /// <summary>
    /// Writes dtos under the given user's key and, once the write completes, makes them the
    /// in-memory list; onlineUserID is not compared with _currentOnlineUserID. On failure the error
    /// is logged and not rethrown, and the list keeps its old content.
    /// </summary>
    public async Task InsertOnlineRecordingsToCacheAsync(List<RecordingDto> dtos, int onlineUserID){
        try{
            await _blobPersistence.BlobCache.InsertObject(GetRecordingsCacheKeyFromUserID(onlineUserID), dtos);
            _internalOnlineRecordingsCache.Edit(list => {
                                                    list.Clear();
                                                    list.AddRange(dtos);
                                                });
        }
        catch(Exception ex){
            Log.Model.Error(ex, $"Unable to insert recordings to cache");
        }
    }

    /// <summary>
    /// Follows the same flow as GetCacheForOnlineRecordings, using the inbox key, for example "42 -
    /// Inbox".
    /// </summary>
    private void GetCacheForInboxMessages(int onlineUserID){
        var key = GetInboxCacheKeyFromUserID(onlineUserID);
        try{
            _cd.Add(_blobPersistence.BlobCache.GetObject<List<CacheableInboxMessage>>(key)
                                    .Catch(Observable.Return(new List<CacheableInboxMessage>()))
                                    .Subscribe(dtos => {
                                                   // This is the same stale-result guard as in the
                                                   // recordings read.
                                                   if (onlineUserID != _currentOnlineUserID) return;
                                                   _internalInboxMessagesCache.Edit(list => {
                                                                                        list.Clear();
                                                                                        list.AddRange(dtos);
                                                                                    });
                                               }));
        }
        catch(KeyNotFoundException){
            Log.Model.Info($"No cache exists for inbox messages for user: {onlineUserID}");
        }
        catch(Exception ex){
            Log.Model.Warn(ex, "Unable to GetCacheForInboxMessages");
        }
    }

    /// <summary>
    /// Uses the same write-then-replace order as InsertOnlineRecordingsToCacheAsync, and failures
    /// are logged and swallowed the same way.
    /// </summary>
    public async Task InsertInboxMessagesToCacheAsync(List<CacheableInboxMessage> messages, int onlineUserID){
        try{
            await _blobPersistence.BlobCache.InsertObject(GetInboxCacheKeyFromUserID(onlineUserID), messages);
            _internalInboxMessagesCache.Edit(list => {
                                                 list.Clear();
                                                 list.AddRange(messages);
                                             });
        }
        catch(Exception ex){
            Log.Model.Error(ex, $"Unable to insert inbox messages to cache");
        }
    }

    /// <summary>
    /// The two key formats differ only in their suffix, so a user's recordings and inbox are stored
    /// under separate entries.
    /// </summary>
    private string GetRecordingsCacheKeyFromUserID(int userID){
        return $"{userID} - Recordings";
    }

    private string GetInboxCacheKeyFromUserID(int userID){
        return $"{userID} - Inbox";
    }

    public void RemoveRecordingFromCache(int recordingID){
        // Matches on Id. An unknown ID logs a warning and changes neither the blob cache nor the
        // list.
        if(_internalOnlineRecordingsCache.Items.FirstOrDefault(r => r.Id == recordingID) == null){
            Log.Model.Warn($"No recording that matches id:{recordingID} was found in cache");
            return;
        }

        try{
            // Every item with that Id is removed, not only the first one found. ToList takes a
            // snapshot, so the callback adds exactly the items that were written.
            IEnumerable<RecordingDto> recordingDtos =
                _internalOnlineRecordingsCache.Items.Where(r => r.Id != recordingID).ToList();
            // The key uses the signed-in user (0 after logout). The view is updated only when the
            // write completes. The surrounding catch covers only errors thrown while setting up
            // the write.
            _cd.Add(_blobPersistence.BlobCache.InsertObject(GetRecordingsCacheKeyFromUserID(_currentOnlineUserID), recordingDtos)
                                    .Subscribe(_ => {
                                                   _internalOnlineRecordingsCache.Edit(list => {
                                                                                           list.Clear();
                                                                                           list.AddRange(recordingDtos);
                                                                                       });
                                               },
                                               ex => Log.Model.Error(ex, $"Unable to remove recording with id: {recordingID} from cache")));
        }
        catch(Exception ex){
            Log.Model.Error(ex, $"Unable to remove recording with id: {recordingID} from cache");
        }
    }

    public void Dispose(){
        // Repeated calls return here without doing anything.
        if(_isDisposed) return;
        try{
            _internalInboxMessagesCache.Dispose();
            _internalOnlineRecordingsCache.Dispose();
            _cd.Dispose();
        }
        finally{
            // The flag is set in finally. If one Dispose call throws, the exception propagates,
            // the disposals after it in the try are skipped, and a second Dispose call does not
            // retry them.
            _isDisposed = true;
        }
    }
}
