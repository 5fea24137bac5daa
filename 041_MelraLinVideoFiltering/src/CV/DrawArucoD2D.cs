/*
 * Draws detected marker outlines, marker IDs, calibration points, a calibration-coverage grid and
 * pose readouts onto a video frame with Direct2D on the Direct3D 11 GPU device. The constructor
 * wraps the output texture's DXGI surface in a Direct2D bitmap and makes it the device context's
 * target, so every Direct2D draw lands in that texture. Render first copies the input texture into
 * the output texture, then Draw fetches the current marker data through the supplied delegate and
 * runs the marker, coverage and extra-info steps inside one BeginDraw/EndDraw pair. Parameters
 * must be set before Render, since each drawing step reads its flags.
 */
using System.Drawing;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using Bitmap1 = SharpDX.Direct2D1.Bitmap1;
using Color = SharpDX.Color;
using Device = SharpDX.Direct3D11.Device;
using Device1 = SharpDX.Direct3D11.Device1;
using Device2D = SharpDX.Direct2D1.Device;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Factory = SharpDX.DirectWrite.Factory;
using Factory1 = SharpDX.Direct2D1.Factory1;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.CV;

/// <summary>
/// Gibt die IDs der Arucos auf das Bild aus.
/// </summary>
public sealed class DrawArucoD2D : IEffectPassCustom
{
    /// <summary>
    /// Only the two textures are null-checked; the device reference and the delegate are stored as
    /// given. The Direct2D factory, device, context, target bitmap, brushes and text formats live
    /// as long as this object and are released in Dispose.
    /// </summary>
    public DrawArucoD2D(Ref<Device> deviceD3D11, IEffectTexture imageTexture, IEffectTexture outputTexture, Func<DetectedArucos> getArucos)
    {
        ArgumentNullException.ThrowIfNull(imageTexture);
        ArgumentNullException.ThrowIfNull(outputTexture);

        _deviceD3D11 = deviceD3D11;
        _imageTexture = imageTexture;
        _getArucos = getArucos;
        // The Direct3D 11 device is queried up to a DXGI Device2 because the Direct2D device is
        // built from the DXGI device, which ties Direct2D to the same GPU device that owns the
        // textures.
        var sharpDevice = _deviceD3D11.Value.QueryInterface<Device1>().QueryInterface<global::SharpDX.DXGI.Device2>();
        _surface = outputTexture.Texture.QueryInterface<Surface>();

        _factoryD2D = new Factory1();
        _d2dDevice = new Device2D(_factoryD2D, sharpDevice);
        _deviceContext = new DeviceContext(_d2dDevice, DeviceContextOptions.None);

        // A Bitmap1 over the output surface makes the output texture itself the render target, so
        // Direct2D drawing writes straight into Output.
        _targetTexture = new Bitmap1(_deviceContext, _surface);
        _deviceContext.Target = _targetTexture;
        _brushArucoBorder = new SolidColorBrush(_deviceContext, Color.Red);

        _brushCoverageFill = new SolidColorBrush[3];

        // Builds three blue brushes whose alpha falls from 1 to 0: i=0 gives 1.0, i=1 gives 0.5,
        // i=2 gives 0.0. DrawCoverage indexes them by clamped frame count, so a cell with no
        // frames is opaque blue and a cell with two or more is fully transparent.
        for (var i = 0; i < _brushCoverageFill.Length; i++)
            _brushCoverageFill[i] = new SolidColorBrush(_deviceContext, new RawColor4(0, 0, 1, 1.0f - (i / (_brushCoverageFill.Length - 1.0f))));

        _brushCoverageGrid = new SolidColorBrush(_deviceContext, Color.White);
        _brushArucoId = new SolidColorBrush(_deviceContext, Color.Red);
        _brushCalibrationPointId = new SolidColorBrush(_deviceContext, Color.White);

        // The DirectWrite factory is only used to create the two text formats and is disposed when
        // the constructor returns.
        using var scope = new Factory();
        // ID labels are centred both ways, so a layout rectangle placed around a point centres the
        // label on that point.
        _textFormatID = new SharpDX.DirectWrite.TextFormat(scope, "Courier New", SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, 24)
                        {
                            TextAlignment = SharpDX.DirectWrite.TextAlignment.Center,
                            ParagraphAlignment = SharpDX.DirectWrite.ParagraphAlignment.Center
                        };

        // Board info is right-aligned, which together with the strip at the right edge in
        // DrawExtraInfo keeps the text against the image border.
        _textFormatBoardInfo = new SharpDX.DirectWrite.TextFormat(scope, "Courier New", SharpDX.DirectWrite.FontWeight.Bold, SharpDX.DirectWrite.FontStyle.Normal, 20)
                        {
                            TextAlignment = SharpDX.DirectWrite.TextAlignment.Trailing
                        };

        Output = outputTexture;
    }

    public RawColor4? RenderBackground { get; }
    public IEffectTexture Output { get; }
    public VideoDetectArucoFilter Parameters { get; set; }

    /// <summary>
    /// The delegate is called before BeginDraw; the finally pairs EndDraw with BeginDraw even if a
    /// step throws. Later steps paint over earlier ones: markers, then coverage, then pose info.
    /// </summary>
    private void Draw()
    {
        var markersData = _getArucos.Invoke();
        try
        {
            _deviceContext.BeginDraw();

            DrawMarkers(markersData.CurrentFrame);
            DrawCoverage(markersData);
            DrawExtraInfo(markersData);
        }
        finally
        {
            _deviceContext.EndDraw();
        }
    }

    private void DrawExtraInfo(DetectedArucos arucos)
    {
        var calibrationFrameQuality = arucos.CalibrationState.CalibrationFrameQuality;
        // Nothing is drawn when the flag is off or no pose was computed for this frame.
        if (!Parameters.DrawExtraInfo || calibrationFrameQuality is null)
            return;

        // Four lines with one decimal each: yaw, pitch and roll with a degree sign, then distance.
        var extraInfoString = $"{calibrationFrameQuality.Yaw:F1}°\n" +
                              $"{calibrationFrameQuality.Pitch:F1}°\n" +
                              $"{calibrationFrameQuality.Roll:F1}°\n" +
                              $"{calibrationFrameQuality.Distance:F1}";

        // The layout rectangle covers the rightmost 100 pixels over the full height; on a
        // 1920-wide surface it spans x 1820 to 1920.
        _deviceContext.DrawText(
            extraInfoString,
            _textFormatBoardInfo,
            new RawRectangleF(
                _surface.Description.Width - 100,
                0.0f,
                _surface.Description.Width,
                _surface.Description.Height),
            _brushArucoId);
    }

    private readonly SolidColorBrush _brushArucoBorder;
    private readonly SolidColorBrush _brushArucoId;
    private readonly SolidColorBrush _brushCalibrationPointId;
    private readonly SolidColorBrush[] _brushCoverageFill;
    private readonly SolidColorBrush _brushCoverageGrid;
    private readonly Device2D _d2dDevice;
    private readonly DeviceContext _deviceContext;
    private readonly Ref<Device> _deviceD3D11;
    private readonly Factory1 _factoryD2D;
    private readonly Func<DetectedArucos> _getArucos;
    private readonly IEffectTexture _imageTexture;
    private readonly Surface _surface;
    private readonly Bitmap1 _targetTexture;
    private readonly SharpDX.DirectWrite.TextFormat _textFormatBoardInfo;
    private readonly SharpDX.DirectWrite.TextFormat _textFormatID;
    private bool _isDisposed;

    public void Render(SharpDX.Direct3D11.DeviceContext deviceContext)
    {
        // A deferred context only records commands, so the copy is issued on the device's
        // immediate context instead, ahead of the Direct2D drawing.
        if (deviceContext.TypeInfo == DeviceContextType.Deferred)
            deviceContext = _deviceD3D11.Value.ImmediateContext;

        // Kopiere erst das eingehende Bild in die Zeichenfläche
        deviceContext.CopyResource(_imageTexture.Texture, Output.Texture);
        // Draw paints over parts of the frame just copied into Output.
        Draw();
    }


    /// <summary>
    /// Divides the input image into the calibration grid's cells and fills the middle third of each
    /// cell with a blue whose opacity shows how many frames the cell has. For 1920x1080 and a 10x6
    /// grid, cells are 192x180 and cell (2,1) gets a square from (448,240) to (512,300).
    /// </summary>
    private void DrawCoverage(DetectedArucos arucos)
    {
        if (!Parameters.DrawCoverage)
            return;

        if (arucos.CalibrationState.CalibrationGrid is null)
            return;

        var gridSizeX = arucos.CalibrationState.CalibrationGrid.GetLength(0);
        var gridSizeY = arucos.CalibrationState.CalibrationGrid.GetLength(1);

        var cellWidth = _imageTexture.Size.Width / gridSizeX;
        var cellHeight = _imageTexture.Size.Height / gridSizeY;

        for (var x = 0; x < gridSizeX; x++)
            for (var y = 0; y < gridSizeY; y++)
            {
                var v = arucos.CalibrationState.CalibrationGrid[x, y];

                var textRect = new RawRectangleF(cellWidth * x, cellHeight * y, cellWidth * x + cellWidth, cellHeight * y + cellHeight);
                var coverageRect = new RawRectangleF(cellWidth * x + cellWidth / 3f,
                                                    cellHeight * y + cellHeight / 3f,
                                                    cellWidth * x + cellWidth - cellWidth / 3f,
                                                    cellHeight * y + cellHeight - cellHeight / 3f);

                // Clamping maps any count above 2 to index 2 and a negative count to 0, so the
                // index always stays inside the brush array.
                var numberOfFrames = Math.Clamp(v.NumberOfFrames, 0, _brushCoverageFill.Length - 1);

                _deviceContext.FillRectangle(coverageRect, _brushCoverageFill[numberOfFrames]);

                // Shows, centred in the whole cell, which axes are still missing: a rotation arrow
                // on the first line when not rolled, and a triangle pointing left or up on the
                // second line when not yawed or not pitched.
                if (Parameters.DrawExtraInfo)
                {
                    var text = string.Empty;

                    if (!v.IsRolled)
                        text += "⟲";

                    text += "\n";

                    if (!v.IsYawed)
                        text += "◁";

                    if (!v.IsPitched)
                        text += "△";

                    _deviceContext.DrawText(text, _textFormatID, textRect, _brushCoverageGrid);
                }
            }
    }

    /// <summary>
    /// Runs two passes: calibration points as filled circles with their IDs, then each marker's
    /// outline, first-corner square and ID at its centre, each part behind its own flag.
    /// </summary>
    private void DrawMarkers(IMarkersCurrentFrame markersCurrentFrame)
    {
        // Kalibrierpunkte
        foreach (var (markerId, markerCorners) in markersCurrentFrame.GetCalibrationPoints())
        {
            var markerCenter = new PointF(markerCorners.X, markerCorners.Y);
            // The radius scales with the target height, e.g. 36 pixels on a 1080-high frame.
            var radius = _targetTexture.Size.Height / 30.0f;

            if (Parameters.DrawCalibrationPoints)
                _deviceContext.FillEllipse(new Ellipse(new RawVector2(markerCenter.X, markerCenter.Y), radius, radius), _brushArucoBorder);

            if (Parameters.DrawCalibrationIds)
                _deviceContext.DrawText(
                    $"{markerId}",
                    _textFormatID,
                    new RawRectangleF(markerCenter.X - _textFormatID.FontSize,
                                      markerCenter.Y + _textFormatID.FontSize / 2,
                                      markerCenter.X + _textFormatID.FontSize,
                                      markerCenter.Y - _textFormatID.FontSize / 2),
                    _brushCoverageGrid);
        }

        // Aruco Boxen und Kalibrierpunkte
        foreach (var (markerIndex, corners) in markersCurrentFrame.GetMarkersWithId())
        {
            var middle = PointF.Empty;

            if (Parameters.DrawMarkers)
            {
                // Connects corner i to corner i+1; the modulo closes the outline from corner 3
                // back to corner 0, so the code needs at least four corners.
                for (var i = 0; i < 4; i++)
                {
                    var p1 = corners[i];
                    var p2 = corners[(i + 1) % 4];

                    _deviceContext.DrawLine(
                        new RawVector2(p1.X, p1.Y),
                        new RawVector2(p2.X, p2.Y),
                        _brushArucoBorder,
                        2); // strokeWidth
                }

                // A 6x6 square on corner 0 marks each marker's first corner.
                var firstPoint = corners[0];
                _deviceContext.FillRectangle(new RawRectangleF(firstPoint.X - 3, firstPoint.Y - 3, firstPoint.X + 3, firstPoint.Y + 3), _brushArucoBorder);
            }

            if (Parameters.DrawMarkerIds)
            {
                // The label sits at the mean of the four corners; middle starts at zero for each
                // marker and is only computed when IDs are drawn.
                for (var i = 0; i < 4; i++)
                {
                    var c = corners[i];
                    middle = new PointF(middle.X + c.X, middle.Y + c.Y);
                }

                middle = new PointF(middle.X / 4, middle.Y / 4);
                _deviceContext.DrawText(
                    $"{markerIndex}",
                    _textFormatID,
                    new RawRectangleF(middle.X - _textFormatID.FontSize,
                                      middle.Y + _textFormatID.FontSize / 2,
                                      middle.X + _textFormatID.FontSize,
                                      middle.Y - _textFormatID.FontSize / 2),
                    _brushArucoId);
            }
        }
    }

    /// <summary>
    /// Releases text formats and brushes first, then the target bitmap, surface, context, Direct2D
    /// device and factory. The finally disposes the device reference and sets the flag even if a
    /// release throws, so a second call returns at once.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _textFormatBoardInfo.Dispose();
            _textFormatID.Dispose();
            _brushArucoBorder.Dispose();
            _brushArucoId.Dispose();
            _brushCalibrationPointId.Dispose();
            foreach (var brush in _brushCoverageFill)
            {
                brush.Dispose();
            }
            _brushCoverageGrid.Dispose();
            _targetTexture.Dispose();
            _surface.Dispose();
            _deviceContext.Dispose();
            _d2dDevice.Dispose();
            _factoryD2D.Dispose();
        }
        finally
        {
            _deviceD3D11.Dispose();
            _isDisposed = true;
        }
    }
}
