using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.GenICam;

public class GenApiTypeInvalidationCacheTests
{
    private readonly IGenApiDescription _description = GenApiDescriptionFactory.Deserialize(GenICamXml.Reader(GenICamXml.Camera11()));
    private readonly List<string> _notified = new();

    public GenApiTypeInvalidationCacheTests()
    {
        // Invalidate logs through the Video logger, which the program sets up at start; the first set-up wins.
        Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    private GenApiTypeInvalidationCache CacheListeningToAll()
    {
        var cache = new GenApiTypeInvalidationCache(_description);
        foreach (var node in _description.Nodes)
            cache.RegisterForInvalidationNotification(node, n => _notified.Add(n.Name));
        return cache;
    }

    [Theory]
    // Register -> Integer reading it (pValue) -> formula using the Integer (pVariable).
    [InlineData("WidthReg", new[] { "WidthReg", "Width", "WidthTimesTwo" })]
    // Lock and bound nodes invalidate the Integer they control.
    [InlineData("TLParamsLocked", new[] { "TLParamsLocked", "Width", "WidthTimesTwo" })]
    [InlineData("WidthMax", new[] { "WidthMax", "Width", "WidthTimesTwo" })]
    // An Enumeration invalidates what it selects (pSelected).
    [InlineData("PixelFormat", new[] { "PixelFormat", "Width", "WidthTimesTwo" })]
    // An entry's availability node invalidates the whole Enumeration.
    [InlineData("ColorAvailable", new[] { "ColorAvailable", "PixelFormat", "Width", "WidthTimesTwo" })]
    // A command's value node (pCommandValue) invalidates the command.
    [InlineData("StopValue", new[] { "StopValue", "AcquisitionStop" })]
    // Nothing depends on the formula itself.
    [InlineData("WidthTimesTwo", new[] { "WidthTimesTwo" })]
    public void Invalidate_NotifiesTheNodeThenEveryNodeDependingOnIt(string changed, string[] expected)
    {
        var cache = CacheListeningToAll();

        cache.Invalidate(_description.Get(changed));

        Assert.Equal(expected, _notified);
    }

    [Fact]
    public void DisposedRegistration_IsNotNotifiedAnyMore()
    {
        var cache = CacheListeningToAll();
        var width = _description.Get("Width");
        var calls = 0;
        var registration = cache.RegisterForInvalidationNotification(width, _ => calls++);

        cache.Invalidate(width);
        registration.Dispose();
        cache.Invalidate(width);

        Assert.Equal(1, calls);
        Assert.Equal(new[] { "Width", "WidthTimesTwo", "Width", "WidthTimesTwo" }, _notified);
    }

    [Theory]
    [InlineData("<Integer Name=\"Height\"><pValue>HeightReg</pValue></Integer>", "Height.pValue -> HeightReg")]
    [InlineData("<IntSwissKnife Name=\"Area\"><pVariable Name=\"H\">Height</pVariable><Formula>H</Formula></IntSwissKnife>", "Area.pVariable -> Height")]
    [InlineData("<Enumeration Name=\"Mode\"><EnumEntry Name=\"EnumEntry_Mode_A\"><pIsAvailable>Nope</pIsAvailable><Value>0</Value></EnumEntry><Value>0</Value></Enumeration>", "<EnumEntry EnumEntry_Mode_A>.pIsAvailable -> Nope")]
    public void DanglingReference_FailsConstruction(string extraNode, string message)
    {
        var description = GenApiDescriptionFactory.Deserialize(GenICamXml.Reader(GenICamXml.Camera11(extraNode)));

        var error = Assert.Throws<InvalidOperationException>(() => new GenApiTypeInvalidationCache(description));

        Assert.Contains(message, error.Message);
    }
}
