/*
 * Checks the sport, activity and bookmark catalogs, both as loaded from embedded resources and as
 * parsed from inline JSON strings. The JSON cases pin the resolution rule shared by the sport and
 * activity loaders: an entry's numeric id is matched to the enum first, its key is the fallback,
 * and an entry that matches neither way is dropped. They also pin how null, blank, JSON-null and
 * malformed input fails. One test crosses catalogs and checks that every embedded activity's
 * bookmark preset exists in the embedded bookmark catalog, so the two resources have to be changed
 * together.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Sports;
using Xunit;

namespace MotionCatalyst.Tests.DomainModel;

/// <summary>
/// The sports, activities and bookmark catalogs that capture and analysis jobs look up, loaded
/// from the part's embedded resources and from JSON through its own loaders.
/// </summary>
public class SportCatalogTests
{
    [Fact]
    public async Task EmbeddedCatalog_LooksUpGolfWithItsActivities()
    {
        // LoadAsync takes no input and reads the shipped resource, so these assertions break if
        // the golf entry in that resource changes.
        var catalog = await new SportCatalogLoaderService().LoadAsync();

        var golf = catalog.GetSport(SportEnum.Golf);
        Assert.Equal("Golf", golf.Label);
        Assert.True(golf.HasActivities);
        Assert.Contains("swing", golf.Activities);
        Assert.Equal("swing", golf.DefaultActivity);
        // The filtered list must hold only sports with activities. Other is expected to have none,
        // so it must never appear there.
        Assert.All(catalog.GetSportsWithActivities(), s => Assert.True(s.HasActivities));
        Assert.DoesNotContain(catalog.GetSportsWithActivities(), s => s.Sport == SportEnum.Other);
    }

    [Fact]
    public void LoadFromJson_ResolvesById_ThenByKey_AndSkipsUnknown()
    {
        // There are three entries, one per branch. Id 1 maps to Golf whatever the key is. Id 9999
        // matches no sport, so the key baseball decides. The entry no_such_sport matches neither
        // way and is skipped. The comment inside the JSON must be accepted by the parser.
        const string json = """
            {
              // comments are allowed
              "version": "2.1",
              "sports": {
                "anything": { "id": 1, "label": "G", "has_activities": true },
                "baseball": { "id": 9999, "label": "B" },
                "no_such_sport": { "id": 9998, "label": "X" }
              }
            }
            """;
        var catalog = new SportCatalogLoaderService().LoadFromJson(json);

        Assert.Equal("2.1", catalog.Version);
        Assert.Equal(2, catalog.Sports.Count);
        Assert.Equal("G", catalog.GetSport(SportEnum.Golf).Label);
        // Setting has_activities to true does not fill the list: with no activities given, it
        // stays empty rather than null.
        Assert.Empty(catalog.GetSport(SportEnum.Golf).Activities);
        Assert.Equal("B", catalog.GetSport(SportEnum.Baseball).Label);
        // A sport absent from the file comes back as null from GetSport, not as an exception.
        Assert.Null(catalog.GetSport(SportEnum.Archery));
    }

    /// <summary>
    /// Null and whitespace-only strings are both treated as missing input and raise
    /// ArgumentNullException.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("  ")]
    public void LoadFromJson_RejectsEmptyInput(string json)
    {
        Assert.Throws<ArgumentNullException>(() => new SportCatalogLoaderService().LoadFromJson(json));
    }

    [Fact]
    public void LoadFromJson_JsonNull_Throws()
    {
        // The literal JSON null parses but yields no catalog object, and the loader reports that
        // as InvalidOperationException instead of returning null.
        Assert.Throws<InvalidOperationException>(() => new SportCatalogLoaderService().LoadFromJson("null"));
    }
}

public class ActivityCatalogTests
{
    [Fact]
    public async Task EmbeddedCatalog_SyncAndAsyncLoads_AgreeOnSwing()
    {
        var loader = new ActivityCatalogLoaderService();
        var sync = loader.Load();
        var async = await loader.LoadAsync();

        var swing = sync.GetActivity(ActivityEnum.Swing);
        Assert.Equal("golf", swing.Group);
        Assert.Equal("golf_swing", swing.BookmarkPreset);
        Assert.Equal(4, swing.CaptureParameters.DurationSec);
        Assert.Equal(2, swing.CaptureParameters.BeforeTriggerSec);
        Assert.Contains("launch_monitor", swing.CaptureParameters.Triggers);
        // The sync and async paths read the same resource, so their activity counts must agree.
        Assert.Equal(sync.Activities.Count, async.Activities.Count);
    }

    [Fact]
    public void LoadFromJson_IdWinsOverKey_KeyFallback_UnknownSkipped()
    {
        // The key batting is overruled by id 1, so that entry lands on Swing and Batting stays
        // absent. The entry counter_movement_jump has an unknown id and resolves by its key. The
        // entry nope matches nothing and is dropped, which leaves two activities.
        const string json = """
            {
              "version": "1",
              "activities": {
                "batting": { "id": 1, "group": "golf", "bookmarks": "p",
                             "capture": { "duration_sec": 3, "before_trigger_sec": 1, "triggers": ["manual"] } },
                "counter_movement_jump": { "id": 9999, "group": "jumps", "bookmarks": "j",
                             "capture": { "duration_sec": 5, "before_trigger_sec": 0, "triggers": [], "variations": ["left_foot"], "target_takes_per_player": 3 } },
                "nope": { "id": 9998, "group": "free", "bookmarks": "x",
                             "capture": { "duration_sec": 1, "before_trigger_sec": 0, "triggers": [] } }
              }
            }
            """;
        var catalog = new ActivityCatalogLoaderService().LoadFromJson(json);

        Assert.Equal(2, catalog.Activities.Count);
        var byId = catalog.GetActivity(ActivityEnum.Swing);
        Assert.Equal("golf", byId.Group);
        // A capture block without variations yields an empty list, not null.
        Assert.Empty(byId.CaptureParameters.Variations);
        Assert.Null(catalog.GetActivity(ActivityEnum.Batting));

        var byKey = catalog.GetActivity(ActivityEnum.CounterMovementJump);
        Assert.Equal(new[] { "left_foot" }, byKey.CaptureParameters.Variations);
        Assert.Equal(3, byKey.CaptureParameters.TargetTakesPerPlayer);
    }

    [Fact]
    public void LoadFromJson_RejectsEmptyInput()
    {
        Assert.Throws<ArgumentNullException>(() => new ActivityCatalogLoaderService().LoadFromJson(""));
    }

    [Fact]
    public async Task EveryEmbeddedActivity_NamesAPresetInTheBookmarkCatalog()
    {
        var activities = new ActivityCatalogLoaderService().Load();
        var bookmarks = await new BookmarkCatalogLoaderService().LoadAsync();

        // Activities without a preset are skipped. The failure message names the activity and its
        // preset, so it shows which link is broken.
        foreach (var activity in activities.Activities.Values.Where(a => !string.IsNullOrEmpty(a.BookmarkPreset)))
            Assert.True(bookmarks.GetPreset(activity.BookmarkPreset) != null, $"{activity.Activity} -> {activity.BookmarkPreset}");
    }
}

public class BookmarkCatalogTests
{
    [Fact]
    public async Task EmbeddedCatalog_GolfSwingPreset_HasOffsetsPhasesAndMovementRange()
    {
        var catalog = await new BookmarkCatalogLoaderService().LoadAsync();

        var preset = catalog.GetPreset("golf_swing");
        Assert.Equal("golf_swing", preset.Key);
        var address = preset.Bookmarks["address"];
        Assert.Equal(Guid.Parse("9902b2d9-dedc-5bad-9206-a6fad7eec2e1"), address.Guid);
        // The offset_ms value becomes a TimeSpan and keeps its sign, here -1500 ms.
        Assert.Equal(TimeSpan.FromMilliseconds(-1500), address.Offset);
        // The phase is compared with a freshly built instance, so this relies on PhaseDefinition
        // comparing by value.
        Assert.Equal(new BookmarkPresetDefinition.PhaseDefinition("Backswing", "address", "top"), preset.Phases[0]);
        Assert.Equal("address", preset.MovementBegin);
        Assert.Equal("finish", preset.MovementEnd);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("no_such_preset")]
    public async Task GetPreset_UnknownOrNullKey_ReturnsNull(string key)
    {
        var catalog = await new BookmarkCatalogLoaderService().LoadAsync();
        Assert.Null(catalog.GetPreset(key));
    }

    [Fact]
    public void LoadFromJson_BadGuid_ThrowsFormatException()
    {
        // Only the guid is malformed and the rest is a well-formed preset, so the expected
        // FormatException is tied to that guid.
        const string json = """
            { "version": "1", "presets": { "p": { "name": "P",
              "bookmarks": { "a": { "guid": "not-a-guid", "label": "A", "offset_ms": 0 } },
              "phases": [], "movement_begin": "a", "movement_end": "a" } } }
            """;
        Assert.Throws<FormatException>(() => new BookmarkCatalogLoaderService().LoadFromJson(json));
    }
}
