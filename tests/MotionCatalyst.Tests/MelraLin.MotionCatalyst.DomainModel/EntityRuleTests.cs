using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Types;
using Xunit;

namespace MotionCatalyst.Tests.DomainModel;

/// <summary>
/// Take and bookmark rules that the take/session jobs rest on.
/// </summary>
public class TakeEntityRuleTests
{
    [Theory]
    [InlineData(null, false, Handedness.Right)]
    [InlineData(null, true, Handedness.Left)]
    [InlineData(Handedness.Right, true, Handedness.Right)]
    [InlineData(Handedness.Left, false, Handedness.Left)]
    public void ResolvedHandedness_OverrideWins_ElseHardwareFlag(Handedness? over, bool leftHanded, Handedness expected)
    {
        var take = new Take { HandednessOverride = over };
        take.Data.IsLeftHanded = leftHanded;
        Assert.Equal(expected, take.ResolvedHandedness);
    }

    [Fact]
    public void Bookmarks_EqualByValue_IgnoringTheirTake()
    {
        var typeId = Guid.NewGuid();
        Bookmark Make(int? takeId, string name) => new Bookmark { Id = 3, Name = name, Time = TimeSpan.FromSeconds(1), TypeID = typeId, TakeId = takeId };

        Assert.Equal(Make(1, "Impact"), Make(2, "Impact"));
        Assert.Equal(Make(1, "Impact").GetHashCode(), Make(2, "Impact").GetHashCode());
        Assert.NotEqual(Make(1, "Impact"), Make(1, "Top"));
        Assert.Single(new HashSet<Bookmark> { Make(1, "Impact"), Make(5, "Impact") });
    }

    [Fact]
    public void ApplicationVersion_PrintsRecordAndExport()
    {
        var text = new ApplicationVersion { Record = "5.1", Export = "5.2" }.ToString();
        Assert.Equal($"Application version:{Environment.NewLine} - Record: 5.1{Environment.NewLine} - Export: 5.2{Environment.NewLine}", text);
    }
}

/// <summary>
/// Turning a point in the plane about a centre.
/// </summary>
public class Length2dRotationTests
{
    [Fact]
    public void RotateAround_TurnsTheOffsetFromTheCentreByTheAngle()
    {
        var rotated = Length2d.FromMeters(2, 1).RotateAround(Length2d.FromMeters(1, 1), UnitsNet.Angle.FromDegrees(90));

        Assert.Equal(1, rotated.X.Meters, 9);
        Assert.Equal(2, rotated.Y.Meters, 9);
    }
}
