/*
 * Tests TelnoRenOnlineModel without reaching any online service. The first test calls its private
 * club-type mapping by reflection. The second checks that an OnlineCacheModel discards a
 * recordings read from its key-value store when the read completes after sign-out.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.ObvaNex.Dto;
using MelraLin.ObvaNex.Dto.Enums;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Tests.TelnoRenViewModel;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.State;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The online model (no service reached) and the online cache that follows its sign-in.
/// </summary>
public sealed class OnlineModelTests
{
    /// <summary>
    /// Two constructor arguments are null!. The other dependencies are fakes or fresh instances,
    /// and each test builds its own model.
    /// </summary>
    private static TelnoRenOnlineModel NewOnlineModel() =>
        new(new TaskModel(), null!, new GeneralSettings(), null!, Fake.Of<ITakeDataFilesService>(), Fake.Of<IUnitOfWork>(), Fake.Of<IActiveStudentService>(),
            Fake.Of<ISportActivityModel>(), Fake.Of<ICollectAnalyticsFactory>(), Fake.Of<ITakeStatsModel>(), Fake.Of<IUsersFlagsModel>());

    [Fact]
    public void A_wedge_take_is_uploaded_with_a_wedge_club_type()
    {
        // The non-public instance method is looked up by its name as it stands. If that name
        // changes, GetMethod returns null and Invoke fails.
        var getClubType = typeof(TelnoRenOnlineModel).GetMethod("GetClupType", BindingFlags.Instance | BindingFlags.NonPublic)!;

        var clubType = getClubType.Invoke(NewOnlineModel(), [new Take { Club = new Club { Name = "Wedge", Type = ClubTypeEnum.Wedge } }]);

        Assert.Equal(ClubType.PitchWedge, clubType);
    }

    [Fact]
    public void A_cache_read_that_ends_after_sign_out_leaves_the_recordings_empty()
    {
        var pendingRead = new Subject<List<RecordingDto>>();
        // The store answers GetObject by key. A key ending in "Recordings" gets the pending
        // subject, and every other key gets a never-completing inbox stream, so only the
        // recordings read can finish.
        var store = Fake.Of<IKeyValueStore>(("GetObject", (Func<object?[], object?>)(a =>
            ((string)a[0]!).EndsWith("Recordings") ? pendingRead : Observable.Never<List<CacheableInboxMessage>>())));
        var online = NewOnlineModel();
        using var cache = new OnlineCacheModel(online, store);

        // The profile is set by reflection to simulate a signed-in user with UserId 7.
        typeof(ObvaNexLoginModel).GetProperty(nameof(ObvaNexLoginModel.UserProfile))!.SetValue(online.LoginModel, new UserProfileDto { UserId = 7 });
        // Credentials are kept; only the session ends while the recordings read is still pending.
        online.LoginModel.LogOut(clearCredentials: false);
        // The late read delivers one recording after sign-out, and the cache must not keep it.
        pendingRead.OnNext([new RecordingDto { Id = 1 }]);

        Assert.Empty(cache.OnlineRecordingsCache.Items);
    }
}
