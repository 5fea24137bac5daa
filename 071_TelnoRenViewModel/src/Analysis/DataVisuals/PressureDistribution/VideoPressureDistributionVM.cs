/*
 * Draws a two-bar 3D overlay of the left/right centre-of-pressure split. Each side has an outline
 * rectangle, an inner box whose height follows that foot's fraction, a one-letter side label and a
 * percentage label. The constructor builds every visual with transparent defaults and combines
 * settings and calibration streams into ShowPressureDistribution, which raises
 * UpdateModelVisual3DVisibility on the UI dispatcher. It also renames the labels whenever the
 * sport changes. Derived classes call UpdatePositionsAndSizes to lay out against calibration and
 * cache the scale, HandleCopDistributionSample to resize only the sides whose fraction changed,
 * and UpdateMaterialsAndColors to apply color and transparency. The children join the root visual
 * only for Rear and StraightOn camera angles.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using MotionCatalyst.Settings;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using Color = MotionCatalyst.Settings.Color;
using Size = MelraLin.Utils.Types.Size;
using Size3D = System.Windows.Media.Media3D.Size3D;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;

public abstract partial class VideoPressureDistributionVM : DataVisualsBaseVM, IVideoPressureDistributionVM
{
    // Dimensions:
    // internalBox: Width = 3cm, Height = Value dependent (Between 0.001cm and ~66cm), Length = 3cm
    // externalRectangle: Width= 4cm, Height=33cm
    // textBlock: Width =~20cm, Height=18cm
    private const double InternalBoxHeight = 0.3; // 30 centimeters
    /// <summary>
    /// Used as the box's length and depth. A sixth of it (0.005) also insets the box from the
    /// rectangle's bottom-left corner.
    /// </summary>
    private const double InternalBoxWidth = 0.03; // 3 centimeters
    /// <summary>
    /// Floor for a bar's height, so a zero fraction still gives a box with a positive size.
    /// </summary>
    private const double MinInternalBoxHeight = 0.0001; // minimum internal box height in meters
    /// <summary>
    /// Added both to the box width and to the full bar height to size the outline rectangle. It is
    /// also the default vertical adjustment for percentage labels.
    /// </summary>
    private const double ExternalRectangleMargin = 0.01; // margin for the external rectangle
    /// <summary>
    /// The rectangle's top-left sits 1.1 rectangle heights above the corner point and 0.3 widths to
    /// its left.
    /// </summary>
    private const double RectangleVerticalOffsetMultiplier = 1.1;
    private const double RectangleHorizontalOffsetMultiplier = 0.3;
    private const double DefaultFontSize = 18;
    /// <summary>
    /// Scale used by the default boxes and the starting value of _cachedScale, so samples that
    /// arrive before any layout are drawn at scale 1.
    /// </summary>
    private const double DefaultScale = 1; // nice arbitrary default we can adjust if needed.
    /// <summary>
    /// Lower clamp for GetScale.
    /// </summary>
    private const double MinimumScale = 0.1;
    /// <summary>
    /// Base vertical gap between the rectangle and its labels.
    /// </summary>
    private const double LabelOffset = 0.04;
    private readonly IMotionCaptureViewPortVM _motionCaptureViewPortVM;
    private readonly ObservableAsPropertyHelper<bool> _showPressureDistributionProp;
    /// <summary>
    /// Written only by UpdatePositionsAndSizes and read when sizing boxes and rectangle lines.
    /// </summary>
    private double _cachedScale = DefaultScale;

    protected readonly ICalibrationViewPortVM CalibrationViewPortVM;
    protected readonly DisposableGroup Cds = [];
    private bool _isDisposed;
    /// <summary>
    /// Last applied fractions, starting at 0. HandleCopDistributionSample compares against them,
    /// and UpdatePositionsAndSizes reuses them so a re-layout keeps the current bar heights.
    /// </summary>
    private double _leftFootFraction;

    protected readonly IPlaybackModel PlaybackModel;
    protected readonly IPressureDistributionSettingsModel PressureDistributionSettingsModel;
    private double _rightFootFraction;
    protected readonly ISchedulers Schedulers;
    protected readonly ISystemStateModel SystemStateModel;

    protected VideoPressureDistributionVM(ICalibrationViewPortVM calibrationViewPortVM,
        ISystemStateModel systemStateModel, ISchedulers schedulers, DataVisualViewIdentifier identifier,
        IPressureDistributionSettingsModel pressureDistributionSettingsModel, IPlaybackModel playbackModel,
        IObservable<MelraLin.DomainModel.Core.SportEnum> sportObservable, IMotionCaptureViewPortVM? motionCaptureViewPortVM = null)
        : base(identifier)
    {
        Schedulers = schedulers;
        SystemStateModel = systemStateModel;
        PressureDistributionSettingsModel = pressureDistributionSettingsModel;
        PlaybackModel = playbackModel;
        CalibrationViewPortVM = calibrationViewPortVM;
        // May be null, in which case GetVisualScaleRatio returns 1.
        _motionCaptureViewPortVM = motionCaptureViewPortVM;
        PressureDistributionVisual = new ModelVisual3D();

        // Initialize visual components
        RightExternalRectangle = CreateDefaultExternalRectangle();
        // The default rectangle has zero size at the origin, so box and label positions computed
        // here are placeholders until UpdatePositionsAndSizes runs.
        RightInternalBox = CreateDefaultInternalBox(RightExternalRectangle, "");
        RightSideTextBlock = CreateDefaultSideLabelTextBlock(RightInternalBox, RightExternalRectangle, "R", "");
        RightPercentageTextBlock = CreateDefaultPercentageTextBlock(RightInternalBox, RightExternalRectangle, "0%");
        // This tooltip stays fixed; the side-label tooltips are replaced per sport.
        RightPercentageTextBlock.TooltipDescription = "Right CoP Distribution";

        LeftExternalRectangle = CreateDefaultExternalRectangle();
        LeftInternalBox = CreateDefaultInternalBox(LeftExternalRectangle, "");
        LeftSideTextBlock = CreateDefaultSideLabelTextBlock(LeftInternalBox, LeftExternalRectangle, "L", "");
        LeftPercentageTextBlock = CreateDefaultPercentageTextBlock(LeftInternalBox, LeftExternalRectangle, "0%");
        LeftPercentageTextBlock.TooltipDescription = "Left CoP Distribution";

        // CombineLatest emits only after all four streams have produced a value. The result is
        // true only when display is enabled, data exists, calibration is complete and a
        // calibration result is present.
        _showPressureDistributionProp = pressureDistributionSettingsModel.ShowPressureDistribution
            .CombineLatest(pressureDistributionSettingsModel.IsDataAvailable,
                calibrationViewPortVM.CalibrationCompleteObs, calibrationViewPortVM.CalibrationResults,
                (showPressureDistribution, isDataAvailable, calibrationComplete, calibrationResults) =>
                    showPressureDistribution && isDataAvailable && calibrationComplete && calibrationResults != null)
            .DistinctUntilChanged()
            .ToProperty(this, vm => vm.ShowPressureDistribution)
            .AddTo(Cds);

        // The handler uses a null-conditional invoke, so nothing happens while no one subscribes
        // to UpdateModelVisual3DVisibility.
        this.WhenAnyValue(vm => vm.ShowPressureDistribution)
            .DistinctUntilChanged()
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(show => { UpdateModelVisual3DVisibility?.Invoke(PressureDistributionVisual, show); })
            .AddTo(Cds);

        // Each sport value replaces the box tooltips and the side-label text on the UI dispatcher.
        sportObservable
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(UpdateSportSpecificLabels).AddTo(Cds);

        // Runs after every visual exists, because Initialize adds them all as children.
        Initialize();

        // With a calibration already available, the layout is applied at once as right-handed with
        // Medium size, and color falls back to gray when none is set. Otherwise everything stays
        // transparent until derived code calls these methods.
        if (calibrationViewPortVM.CalibrationResults.Value != null)
        {
            UpdatePositionsAndSizes(false, calibrationViewPortVM.CalibrationResults.Value,
                DataVisualsArrowSizeEnum.Medium);
            UpdateMaterialsAndColors(pressureDistributionSettingsModel.Transparency.Value,
                pressureDistributionSettingsModel.Color.Value ?? Color.Gray);
        }
    }

    /// <summary>
    /// Root visual that the view shows or hides. Its children are the eight bar and label visuals.
    /// </summary>
    public ModelVisual3D PressureDistributionVisual { get; }

    /// <summary>
    /// True if the visual will be displayed and at least on sample has been processed
    /// </summary>
    public bool ShowPressureDistribution => _showPressureDistributionProp.Value;

    private FastBoxVisual3D LeftInternalBox { get; }
    private FastBoxVisual3D RightInternalBox { get; }

    private HelixRectangleVisual3D LeftExternalRectangle { get; }
    private HelixRectangleVisual3D RightExternalRectangle { get; }

    private PressureDistributionBillboardTextVisual3D LeftSideTextBlock { get; }

    private PressureDistributionBillboardTextVisual3D RightSideTextBlock { get; }
    private PressureDistributionPercentageBillboardVisual3D LeftPercentageTextBlock { get; }

    private PressureDistributionPercentageBillboardVisual3D RightPercentageTextBlock { get; }

    public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;
    /// <summary>
    /// Fallback image size for font sizing when no calibration origin exists. Elsewhere the origin
    /// is doubled to get the image size, e.g. origin (640, 360) gives 1280×720.
    /// </summary>
    private static readonly Size DefaultImageSize = new(1280, 720); // 720p HD, 16:9 Aspect Ratio
    
    // internal box, always initialized with a 100% distribution to the foot - hidden until a pressure distribution result is returned.
    private static FastBoxVisual3D CreateDefaultInternalBox(HelixRectangleVisual3D rectangle, string tooltipLabel)
    {
        // At scale 1 and fraction 1, this gives Size3D(0.03, 0.3, 0.03). The Y component is the
        // bar height, and it goes to the box's Width property, as it does in UpdateInternalBox.
        var boxSize = GetInternalBoxSize(DefaultScale);
        return new FastBoxVisual3D
        {
            Length = boxSize.X,
            Width = boxSize.Y,
            Height = boxSize.Z,
            Center = GetInternalBoxPosition(boxSize, rectangle),
            // Transparency (alpha) is being applied to the diffuse material of the internal boxes.
            Material = new DiffuseMaterial(Brushes.Transparent),
            BackMaterial = new DiffuseMaterial(Brushes.Transparent),
            TooltipLabel = tooltipLabel,
            PercentageValue = 0
        };
    }

    /// <summary>
    /// Outline drawn in the x/y plane with no size and invisible lines until layout and color are
    /// applied.
    /// </summary>
    private static HelixRectangleVisual3D CreateDefaultExternalRectangle()
    {
        return new HelixRectangleVisual3D
        {
            Size = new System.Windows.Size(),
            Position = new Point3D(),
            LineThickness = 2,
            LineColor = Colors.Transparent,
            WidthDirection = new Vector3D(1, 0, 0), // Set WidthDirection explicitly (x direction)
            HeightDirection = new Vector3D(0, 1, 0) // Set HeightDirection explicitly (y direction)
        };
    }

    /// <summary>
    /// Create simple text blocks that will always face the camera, useful for labeling left and right distribution.
    /// </summary>
    private PressureDistributionBillboardTextVisual3D CreateDefaultSideLabelTextBlock(
        FastBoxVisual3D boxVisual3D, HelixRectangleVisual3D rectangleVisual3D, string text, string tooltipText)
    {
        // The scale argument 1 selects the 0.002 label adjustment in GetSideLabelPosition.
        var sideLabelTextBlock = CreateTextBlock(GetSideLabelPosition(boxVisual3D, rectangleVisual3D, 1), text);
        var imageSize = CalibrationViewPortVM.CalibrationResults.Value?.Origin is { } origin
            ? new Size((int)(origin.X * 2), (int)(origin.Y * 2))
            : DefaultImageSize;
        // 0.75 matches the Small and Medium font factor in UpdatePositionsAndSizes, multiplied by
        // the viewport's visual-scale ratio.
        sideLabelTextBlock.UpdateFontSize(imageSize, 0.75 * GetVisualScaleRatio());
        sideLabelTextBlock.TooltipText = tooltipText;
        return sideLabelTextBlock;
    }

    /// <summary>
    /// Create simple text blocks that will always face the camera, useful for labeling left and right percentages.
    /// </summary>
    private PressureDistributionPercentageBillboardVisual3D CreateDefaultPercentageTextBlock(
        FastBoxVisual3D boxVisual3D, HelixRectangleVisual3D rectangleVisual3D, string text)
    {
        var imageSize = CalibrationViewPortVM.CalibrationResults.Value?.Origin is { } origin
            ? new Size((int)(origin.X * 2), (int)(origin.Y * 2))
            : DefaultImageSize;
        // The text starts transparent and only becomes visible once UpdateMaterialsAndColors sets
        // a foreground.
        var textBlock = new PressureDistributionPercentageBillboardVisual3D(imageSize)
        {
            Position = GetPercentageTextPosition(boxVisual3D, rectangleVisual3D, 1),
            Text = text,
            Foreground = Brushes.Transparent,
            Background = Brushes.Transparent,
            Padding = 5
        };
        textBlock.UpdateFontSize(imageSize, 0.75 * GetVisualScaleRatio());
        return textBlock;
    }

    /// <summary>
    /// Only sets position and text; callers size the font afterwards.
    /// </summary>
    private PressureDistributionBillboardTextVisual3D CreateTextBlock(Point3D position, string text)
    {
        var imageSize = CalibrationViewPortVM.CalibrationResults.Value?.Origin is { } origin
            ? new Size((int)(origin.X * 2), (int)(origin.Y * 2))
            : DefaultImageSize;
        var textBlock = new PressureDistributionBillboardTextVisual3D(imageSize)
        {
            Position = position,
            Text = text,
            Foreground = Brushes.Transparent,
            Background = Brushes.Transparent,
            Padding = 5
        };
        return textBlock;
    }

    /// <summary>
    /// For other camera angles the root stays empty, yet later updates still change the detached
    /// visuals.
    /// </summary>
    private void Initialize()
    {
        // don't display if not down the line
        if (Identifier.CameraAngle != CameraAngleEnum.Rear &&
            Identifier.CameraAngle != CameraAngleEnum.StraightOn) return;
        PressureDistributionVisual.Children.Add(RightExternalRectangle);
        PressureDistributionVisual.Children.Add(LeftExternalRectangle);
        PressureDistributionVisual.Children.Add(RightInternalBox);
        PressureDistributionVisual.Children.Add(LeftInternalBox);
        PressureDistributionVisual.Children.Add(RightSideTextBlock);
        PressureDistributionVisual.Children.Add(LeftSideTextBlock);
        PressureDistributionVisual.Children.Add(RightPercentageTextBlock);
        PressureDistributionVisual.Children.Add(LeftPercentageTextBlock);
    }

    /// <summary>
    /// Updates the transparency of the internal boxes (alpha channel of their material)
    /// </summary>
    protected void UpdateMaterialsAndColors(int transparency, Color color)
    {
        // Convert the transparency percentage (0-100) to an opacity fraction (1-0)
        var opacityFraction = 1 - transparency / 100f;
        // Example: transparency 25 gives opacity 0.75 and alpha 191.25; transparency 100 gives
        // alpha 0.
        var alpha = opacityFraction * 255;

        var alphaColor = color.ToWindowsColorWithAlpha(alpha);
        var solidColorBrush = new SolidColorBrush(alphaColor);

        // Create a brush with the reduced opacity
        var transparentBrush = BrushHelper.ChangeOpacity(Brushes.Black, opacityFraction);

        // A single material is shared by the front and back faces of both boxes.
        var material = new DiffuseMaterial(solidColorBrush);

        // The outlines use the same alpha-adjusted color as the boxes and text.
        LeftExternalRectangle.LineColor = alphaColor;
        RightExternalRectangle.LineColor = alphaColor;

        LeftInternalBox.Material = material;
        LeftInternalBox.BackMaterial = material;

        RightInternalBox.Material = material;
        RightInternalBox.BackMaterial = material;

        // Update the text block foreground based on the transparency value
        LeftSideTextBlock.Foreground = solidColorBrush;
        RightSideTextBlock.Foreground = solidColorBrush;
        LeftPercentageTextBlock.Foreground = solidColorBrush;
        RightPercentageTextBlock.Foreground = solidColorBrush;
        LeftSideTextBlock.Background = transparentBrush;
        RightSideTextBlock.Background = transparentBrush;
        LeftPercentageTextBlock.Background = transparentBrush;
        RightPercentageTextBlock.Background = transparentBrush;
    }

    /// <summary>
    /// The front-plate name goes to the left side and the back-plate name to the right. The first
    /// character of each name becomes the side label, so each name needs at least one character.
    /// </summary>
    private void UpdateSportSpecificLabels(MelraLin.DomainModel.Core.SportEnum sport)
    {
        var leftFootName = GraphEntryTitleHelper.GetForcePlateFrontName(sport);
        var rightFootName = GraphEntryTitleHelper.GetForcePlateBackName(sport);

        LeftInternalBox.TooltipLabel = leftFootName;
        RightInternalBox.TooltipLabel = rightFootName;

        // Update billboard text labels
        LeftSideTextBlock.Text = leftFootName[0].ToString();
        RightSideTextBlock.Text = rightFootName[0].ToString();

        // Update tooltips for the billboard text labels
        LeftSideTextBlock.TooltipText = $"{leftFootName} CoP Distribution";
        RightSideTextBlock.TooltipText = $"{rightFootName} CoP Distribution";
    }

    protected void HandleCopDistributionSample(CopDistributionSample copDistribution, bool isLeftHanded)
    {
        double leftFootFraction = 0, rightFootFraction = 0;
        // A sample equal to the default value counts as no data and leaves both fractions at 0,
        // which shrinks both bars to the minimum height.
        var isDataAvailable = !copDistribution.Equals(default(CopDistributionSample));

        if (isDataAvailable)
        {
            // A missing left/right split also leaves both fractions at 0.
            if (copDistribution.LeftRightDistribution != null)
            {
                var leftDistribution = copDistribution.LeftRightDistribution.Value.DecimalFractions;
                // Example: a split of 0.7 gives left 0.7 and right 0.3, or left 0.3 and right 0.7
                // when left-handed.
                if (!isLeftHanded)
                {
                    // Non-left-handed: Front = left foot, Back = right foot
                    leftFootFraction = leftDistribution;
                    rightFootFraction = 1 - leftDistribution;
                }
                else
                {
                    // Left-handed: Front = right foot, Back = left foot
                    leftFootFraction = 1 - leftDistribution;
                    rightFootFraction = leftDistribution;
                }
            }
        }

        // Exact comparison against the stored fractions, so only a side whose value actually
        // changed is resized and relabelled.
        var updateLeft = _leftFootFraction != leftFootFraction;
        var updateRight = _rightFootFraction != rightFootFraction;
        _leftFootFraction = leftFootFraction;
        _rightFootFraction = rightFootFraction;

        if (updateLeft)
        {
            // Height is 0.3 × scale × fraction; for example, scale 1.2 and fraction 0.7 give
            // 0.252.
            var size = GetInternalBoxSize(_cachedScale, leftFootFraction);
            UpdateInternalBox(LeftInternalBox, LeftExternalRectangle, size);
            LeftPercentageTextBlock.UpdateFromFraction(leftFootFraction);
            // Stored on the box as a 0–100 value, e.g. 0.7 becomes 70.
            LeftInternalBox.PercentageValue = leftFootFraction * 100;
        }

        if (updateRight)
        {
            var size = GetInternalBoxSize(_cachedScale, rightFootFraction);
            UpdateInternalBox(RightInternalBox, RightExternalRectangle, size);
            RightPercentageTextBlock.UpdateFromFraction(rightFootFraction);
            RightInternalBox.PercentageValue = rightFootFraction * 100;
        }
    }

    protected void UpdatePositionsAndSizes(bool isLeftHanded, ICalibrationResults? calibrationResults,
        DataVisualsArrowSizeEnum size)
    {
        // A null calibration leaves the current layout untouched.
        if (calibrationResults == null) return;

        // back and front corner point correspond to the left and right foot, not the back/front camera
        var (rightCorner, leftCorner) =
            GetCornerPoints(isLeftHanded, calibrationResults);

        // Must be set before the sizes and rectangles below, because UpdateRectangle reads
        // _cachedScale for the line thickness and rectangle height.
        _cachedScale = GetScale(calibrationResults.PixelsPerMeter, size);

        var rightInternalBoxSize = GetInternalBoxSize(_cachedScale, _rightFootFraction);
        var leftInternalBoxSize = GetInternalBoxSize(_cachedScale, _leftFootFraction);

        // Rectangles are placed first, because the box and label positions read each rectangle's
        // Position and Size.
        UpdateRectangle(rightInternalBoxSize, rightCorner, RightExternalRectangle);
        UpdateRectangle(leftInternalBoxSize, leftCorner, LeftExternalRectangle);

        UpdateInternalBox(RightInternalBox, RightExternalRectangle, rightInternalBoxSize);
        UpdateInternalBox(LeftInternalBox, LeftExternalRectangle, leftInternalBoxSize);

        // The numeric value of the size enum is passed as the scale argument, which the position
        // helpers match against 1 and 3.
        RightSideTextBlock.Position = GetSideLabelPosition(RightInternalBox, RightExternalRectangle, (int)size);
        LeftSideTextBlock.Position = GetSideLabelPosition(LeftInternalBox, LeftExternalRectangle, (int)size);
        RightPercentageTextBlock.Position = GetPercentageTextPosition(RightInternalBox, RightExternalRectangle, (int)size);
        LeftPercentageTextBlock.Position = GetPercentageTextPosition(LeftInternalBox, LeftExternalRectangle, (int)size);

        // Dynamically adjust font size for side labels to better fit within internal boxes
        var imageSize = new Size((int)(calibrationResults.Origin.X * 2), (int)calibrationResults.Origin.Y * 2);
        var visualScale = GetVisualScaleRatio();

        // Calculate font size based on size enum
        var fontSizeScale = size switch
        {
            DataVisualsArrowSizeEnum.Small => 0.75,
            DataVisualsArrowSizeEnum.Medium => 0.75,
            DataVisualsArrowSizeEnum.Large => 1.5,
            _ => 0.75
        };
        RightSideTextBlock.UpdateFontSize(imageSize, fontSizeScale * visualScale);
        LeftSideTextBlock.UpdateFontSize(imageSize, fontSizeScale * visualScale);
        RightPercentageTextBlock.UpdateFontSize(imageSize, fontSizeScale * visualScale);
        LeftPercentageTextBlock.UpdateFontSize(imageSize, fontSizeScale * visualScale);

        // Calculate padding based on size enum
        var basePadding = 5;
        var paddingScale = size switch
        {
            DataVisualsArrowSizeEnum.Small => 0.75,
            DataVisualsArrowSizeEnum.Medium => 0.75,
            DataVisualsArrowSizeEnum.Large => 1.5,
            _ => 0.75
        };
        // This gives 7.5 for Large and 3.75 for every other size.
        var padding = basePadding * paddingScale;
        RightSideTextBlock.Padding = padding;
        LeftSideTextBlock.Padding = padding;
        RightPercentageTextBlock.Padding = padding;
        LeftPercentageTextBlock.Padding = padding;
    }

    /// <summary>
    /// Scene positions of the calibration's bottom corners, placed like the other overlays
    /// (relative to the camera position, normalised to the origin). The right foot is at the
    /// bottom-right corner; for a left-handed player the corners swap.
    /// </summary>
    private static (Point3D rightCorner, Point3D leftCorner) GetCornerPoints(bool isLeftHanded, ICalibrationResults calibrationResults)
    {
        // Each corner is first made relative to the camera position, then normalized against the
        // calibration origin and converted to a scene point.
        var cameraPosition = calibrationResults.CameraPosition;

        Point3D ToScene(MelraLin.Utils.Types.Vector3 corner) =>
            NormalizePosition(new MelraLin.MotionCatalyst.DomainModel.Types.Point3D(
                    corner.X - cameraPosition.X, corner.Y - cameraPosition.Y, corner.Z - cameraPosition.Z),
                calibrationResults.Origin).Adapt();

        var bottomRight = ToScene(calibrationResults.CalibrationBottomRight);
        var bottomLeft = ToScene(calibrationResults.CalibrationBottomLeft);
        // Left-handed players swap the corners, so the right bar uses the bottom-left corner.
        return isLeftHanded ? (bottomLeft, bottomRight) : (bottomRight, bottomLeft);
    }

    private void UpdateRectangle(Size3D internalBoxSize, Point3D corner, HelixRectangleVisual3D rectangle
    )
    {
        // Thickness grows with the square of the scale: scale 2 gives 8, and scale 0.1 gives 0.02.
        var lineThickness = 2 * Math.Pow(_cachedScale, 2);

        // Only the width depends on the box. The height always covers a full bar regardless of the
        // current fraction.
        var externalRectangleSize = GetExternalRectangleSize(_cachedScale, internalBoxSize.X);

        var externalRectanglePosition = GetExternalRectanglePosition(externalRectangleSize, corner);
        rectangle.Position = externalRectanglePosition;
        rectangle.Size = externalRectangleSize;
        rectangle.LineThickness = lineThickness;
    }

    private static double GetScale(double pixelsPerMeter, DataVisualsArrowSizeEnum size)
    {
        // Scale is pixelsPerMeter raised to 0.3, times a size factor. For example, 1000 px/m gives
        // about 7.94, times 0.20 for Medium gives about 1.59.
        var scaledScale = Math.Pow(pixelsPerMeter, InternalBoxHeight) * size switch
        {
            DataVisualsArrowSizeEnum.Small => 0.15,
            DataVisualsArrowSizeEnum.Medium => 0.20,
            DataVisualsArrowSizeEnum.Large => 0.25,
            _ => 0.15
        };
        // Results below 0.1, such as a zero pixel density, are raised to MinimumScale.
        return Math.Max(MinimumScale, scaledScale);
    }
    
    private static void UpdateInternalBox(FastBoxVisual3D internalBox, HelixRectangleVisual3D externalRect,
        Size3D size)
    {
        internalBox.BeginEdit();
        internalBox.Length = size.X;
        internalBox.Width = size.Y;
        internalBox.Height = size.Z;
        // The center is computed from the new size and the rectangle, not from the box's previous
        // properties.
        internalBox.Center = GetInternalBoxPosition(size, externalRect);
        internalBox.EndEdit();
    }

    private static Point3D GetInternalBoxPosition(Size3D boxSize, HelixRectangleVisual3D rectangle)
    {
        // Anchors the box at the rectangle's bottom-left, inset by 0.005 on each axis. Position is
        // the rectangle's top edge, so subtracting Height gives the bottom, and the bar grows
        // upward from there.
        var x = rectangle.Position.X + (boxSize.X / 2 + InternalBoxWidth / 6);
        var y = rectangle.Position.Y - rectangle.Size.Height + (boxSize.Y / 2 + InternalBoxWidth / 6);
        return new Point3D(x, y, rectangle.Position.Z);
    }

    private static Size3D GetInternalBoxSize(double scale, double? heightFraction = 1)
    {
        // The product is nullable, so a null fraction yields 0, which the next line raises to
        // 0.0001.
        var height = InternalBoxHeight * scale * heightFraction ?? 0;
        height = Math.Max(height, MinInternalBoxHeight);
        // The width depends only on the scale, not on the fraction; scale 1 gives 0.03.
        var width = InternalBoxWidth * scale;
        return new Size3D(width, height, width);
    }

    private static System.Windows.Size GetExternalRectangleSize(double scale, double internalBoxWidth)
    {
        // internalBox width is scaled so internalBoxWidth works even if scale is >1
        var height = InternalBoxHeight * scale; //always
        // At scale 1 and box width 0.03, the rectangle is 0.04 wide and 0.31 tall.
        var width = internalBoxWidth + ExternalRectangleMargin;
        var margin = height + ExternalRectangleMargin;
        return new System.Windows.Size(width, margin);
    }

    private static Point3D GetSideLabelPosition(FastBoxVisual3D boxVisual3D, HelixRectangleVisual3D rectangleVisual3D,
        double scale)
    {
        // A scale argument of 1 gives 0.002, 3 gives 0.008, and any other value gives 0.005. The
        // side label sits that far plus 0.04 above the rectangle's top edge.
        var scaledAdjustment = scale switch
        {
            1 => 0.002,
            3 => 0.008,
            _ => 0.005
        };
        var offset = LabelOffset + scaledAdjustment;
        return new Point3D(
            boxVisual3D.Center.X,
            rectangleVisual3D.Position.Y + offset,
            boxVisual3D.Center.Z
        );
    }

    private static Point3D GetPercentageTextPosition(FastBoxVisual3D boxVisual3D, HelixRectangleVisual3D rectangleVisual3D,
        double scale)
    {
        // take rectangle height + label offset + percentage offset and apply to y position
        var scaledAdjustment = scale switch
        {
            1 => 0.002,
            3 => 0.025,
            _ => ExternalRectangleMargin
        };
        // Places the percentage label below the rectangle's bottom edge by 0.04 plus the
        // adjustment.
        var offset = rectangleVisual3D.Size.Height + LabelOffset + scaledAdjustment;
        return new Point3D(
            boxVisual3D.Center.X,
            rectangleVisual3D.Position.Y - offset,
            boxVisual3D.Center.Z
        );
    }

    private static Point3D GetExternalRectanglePosition(System.Windows.Size size, Point3D cornerPoint)
    {
        // This slightly moves the external rectangle out of the way of the internal box
        var height = size.Height * RectangleVerticalOffsetMultiplier;
        var width = size.Width * RectangleHorizontalOffsetMultiplier;
        return new Point3D(cornerPoint.X - width, cornerPoint.Y + height, cornerPoint.Z);
    }

    /// <summary>
    /// Ratio of the viewport's visual scale to 0.75: a visual scale of 1.5 gives 2, and a missing
    /// viewport gives 1.
    /// </summary>
    private float GetVisualScaleRatio()
    {
        // base 0.75
        return _motionCaptureViewPortVM?.VisualScale / 0.75f ?? 1f;
    }

    public void Dispose()
    {
        // Repeat calls do nothing. The flag is set in finally, so a failure during disposal still
        // prevents another attempt.
        if (_isDisposed) return;

        try
        {
            _showPressureDistributionProp.Dispose();
            Cds.Dispose();
            LeftInternalBox?.Dispose();
            RightInternalBox?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
