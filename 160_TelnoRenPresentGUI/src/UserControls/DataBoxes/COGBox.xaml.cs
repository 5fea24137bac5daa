/*
 * Shows centre-of-gravity data from a force plate in a WPF box: a marker moving over a drawn COG
 * path, left/right weight bars and heel/toe labels, a foot graphic tilted by the forward COG
 * percentage, two placed feet with coloured pressure zones, and an optional 32x32 pressure-sensor
 * overlay. In playback, PreparePlayback adds the marker and calls LoadCOGPathData, which fills
 * m_COGLineList and sets the _startOfCogData/_endOfCogData window. PlaybackPositionChanged then
 * drives UpdateCurrentCOGPosition and UpdateCurrentStancePositon for each time. In live mode,
 * LiveForcePlateDataUpdated and LiveTactilusDataUpdated feed the same two methods. Reset must run
 * before LoadCOGPathData, because Reset is where m_COGLineList is created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Backend;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.StanceData;
using TelnoRen.Present.Common.Extensions;
using TelnoRen.Presentation;
using DataInfo=TelnoRen.Model.Common.DataInfo;
using TelnoRen.Model.DataComputation.DataViews;
using StateModel = TelnoRen.Model.State.StateModel;
using SystemStateEnum = TelnoRen.Model.State.SystemStateEnum;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
  /// <summary>
  /// Interaction logic for COGBox.xaml
  /// </summary>
  public partial class COGBox : BaseLiveDataBox
  {
    /// <summary>
    /// The marker starts yellow; path segments already passed in playback turn black, and segments
    /// still ahead stay white.
    /// </summary>
    private readonly Brush m_CogEllipseColor = Brushes.Yellow;
    private readonly Brush m_CogLineActiveColor = Brushes.Black;
    private readonly Brush m_CogLineInactiveColor = Brushes.White;
    readonly SolidColorBrush _sensorBrush_0 = new SolidColorBrush(Colors.Transparent);
    /// <summary>
    /// The sensor brushes differ only in the alpha at the centre stop (80, 110, 180, 255), so
    /// higher pressure bands draw brighter spots, while every spot fades to transparent at its rim.
    /// </summary>
    readonly RadialGradientBrush _sensorBrush_1 = new RadialGradientBrush(new GradientStopCollection { new GradientStop(Color.FromArgb(80, 255, 255, 255), 0), new GradientStop(Color.FromArgb(50, 255, 255, 255), 0.8), new GradientStop(Color.FromArgb(0, 255, 255, 255), 1) });
    readonly RadialGradientBrush _sensorBrush_2 = new RadialGradientBrush(new GradientStopCollection { new GradientStop(Color.FromArgb(110, 255, 255, 255), 0), new GradientStop(Color.FromArgb(50, 255, 255, 255), 0.8), new GradientStop(Color.FromArgb(0, 255, 255, 255), 1) });
    readonly RadialGradientBrush _sensorBrush_3 = new RadialGradientBrush(new GradientStopCollection { new GradientStop(Color.FromArgb(180, 255, 255, 255), 0), new GradientStop(Color.FromArgb(50, 255, 255, 255), 0.8), new GradientStop(Color.FromArgb(0, 255, 255, 255), 1) });
    readonly RadialGradientBrush _sensorBrush_4 = new RadialGradientBrush(new GradientStopCollection { new GradientStop(Color.FromArgb(255, 255, 255, 255), 0), new GradientStop(Color.FromArgb(50, 255, 255, 255), 0.8), new GradientStop(Color.FromArgb(0, 255, 255, 255), 1) });
    /// <summary>
    /// The 11x11 marker for the current centre of gravity. Reset clears the canvas, and PrepareLive
    /// or PreparePlayback adds the marker back above the path.
    /// </summary>
    readonly Ellipse COGEllipse;
    /// <summary>
    /// One rotation is shared by FootPath and ShoeRectangle, so setting its Angle once tilts both
    /// shapes together.
    /// </summary>
    private readonly RotateTransform m_FootTransform;
    private readonly Ellipse[,] m_sensorArray;
    /// <summary>
    /// Together with _startOfCogData, marks the inclusive time window whose COG samples are drawn
    /// as the path. Only LoadCOGPathData sets both values.
    /// </summary>
    private TimeSpan _endOfCogData;
    private bool _pressureMappingState;
    private TimeSpan _startOfCogData;
    /// <summary>
    /// The stance last shown. PlaybackPositionChanged and UpdateCurrentStancePositon replace it,
    /// and the checkbox handler redraws the sensor map from its raw data.
    /// </summary>
    public StanceInfo CurrentStance = null;
    /// <summary>
    /// Each entry pairs a drawn path segment with the time of its end sample, so playback can
    /// colour the segments by the current position.
    /// </summary>
    private List<LineTime> m_COGLineList;
    /// <summary>
    /// Records whether FadeOut has run, so each fade storyboard starts only once per change between
    /// shown and hidden feet.
    /// </summary>
    private bool m_FeetFaded;
    private TranslateTransform tTransform;
    /// <summary>
    /// Hands the XAML content grid to the base data box.
    /// </summary>
    public override Grid ContentPage
    {
      get { return ContentGrid; }
    }
        
    public override Grid InfoPage
    {
      get { return InfoGrid; }
    }


    /// <summary>
    /// Builds the fixed visuals once: frozen sensor brushes, the marker, the shared foot rotation
    /// and the 1024 sensor ellipses.
    /// </summary>
    public COGBox()
    {
      InitializeComponent();

      // The brushes are cached and frozen because the same instances are assigned to many ellipses
      // on each update. A frozen Freezable cannot be changed afterwards.
      RenderOptions.SetCachingHint(_sensorBrush_0, CachingHint.Cache);
      RenderOptions.SetCachingHint(_sensorBrush_1, CachingHint.Cache);
      RenderOptions.SetCachingHint(_sensorBrush_2, CachingHint.Cache);
      RenderOptions.SetCachingHint(_sensorBrush_3, CachingHint.Cache);
      RenderOptions.SetCachingHint(_sensorBrush_4, CachingHint.Cache);

      _sensorBrush_0.Freeze();
      _sensorBrush_1.Freeze();
      _sensorBrush_2.Freeze();
      _sensorBrush_3.Freeze();
      _sensorBrush_4.Freeze();

      DataBoxType = DataBoxType.COG;

      COGEllipse = new Ellipse
                     {
                       Width = 11,
                       Height = 11,
                       Fill = m_CogEllipseColor,
                       Stroke = null
                     };

      // Centring the render origin makes any rotation of the marker turn it about its own middle.
      COGEllipse.RenderTransformOrigin = new Point(0.5, 0.5);
      m_FootTransform = new RotateTransform();
      FootPath.RenderTransform = m_FootTransform;
      ShoeRectangle.RenderTransform = m_FootTransform;

      // The feet start fully transparent and are shown later by the Prepare methods or the fade
      // storyboards.
      InfoLabelGrid.Visibility = Visibility.Visible;
      LeftFoot.Opacity = 0;
      RightFoot.Opacity = 0;

      // The 32x32 ellipses are created once and kept. UpdateSensorColors only switches their
      // visibility and fill, and never adds or removes elements.
      m_sensorArray = new Ellipse[32, 32];
      for (int row = 0; row < 32; row++)
      {
        for (int col = 0; col < 32; col++)
        {
          var e = new Ellipse { IsHitTestVisible = false, Width = 14, Height = 10, StrokeThickness = 0 };
          m_sensorArray[row, col] = e;
          SensorGrid.Children.Add(e);
        }
      }

      SensorGrid.SizeChanged += SensorGrid_SizeChanged;
      PressureMappingCheckbox.Unchecked += PressureMappingCheckbox_UnChecked;
      PressureMappingCheckbox.Checked += PressureMappingCheckbox_Checked;
    }

    /// <summary>
    /// Spreads the 32 columns and rows evenly over the new size. With a width of 320 px the spacing
    /// is 10 px, so column 5 sits at 5*10-3 = 47 px. The -3 pulls every spot up and left by the
    /// same amount.
    /// </summary>
    private void SensorGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      double sensorSpacingX = e.NewSize.Width / 32.0;
      double sensorSpacingY = e.NewSize.Height / 32.0;

      for (int row = 0; row < 32; row++)
      {
        for (int col = 0; col < 32; col++)
        {
          Ellipse el = m_sensorArray[row, col];
          Canvas.SetLeft(el, (col * sensorSpacingX) - 3);
          Canvas.SetTop(el, (row * sensorSpacingY) - 3);
        }
      }
    }

    /// <summary>
    /// Switching the overlay on hides the placed feet, saves the choice to settings, and paints the
    /// map at once from the current stance when it has raw data.
    /// </summary>
    private void PressureMappingCheckbox_Checked(object sender, RoutedEventArgs e)
    {
      LeftFoot.Visibility = Visibility.Hidden;
      RightFoot.Visibility = Visibility.Hidden;
      SettingsModel.Instance.General.DisplayPressureMapping = true;
      _pressureMappingState = true;
      if (CurrentStance != null && CurrentStance.RawData != null)
      {
        UpdateSensorColors(CurrentStance.RawData.Data);
      }
    }

    /// <summary>
    /// An all-zero 32x32 array collapses every sensor ellipse, because 0 falls in the &lt;=300
    /// band.
    /// </summary>
    private void PressureMappingCheckbox_UnChecked(object sender, RoutedEventArgs e)
    {
      _pressureMappingState = false;
      LeftFoot.Visibility = Visibility.Visible;
      RightFoot.Visibility = Visibility.Visible;
      UpdateSensorColors(new int[32, 32]);
      SettingsModel.Instance.General.DisplayPressureMapping = false;
    }

    /// <summary>
    /// Returns the box to an empty state: canvas cleared (marker and path included), feet hidden,
    /// bars and labels zeroed, foot rotation reset, sensor map cleared, and a new empty segment
    /// list.
    /// </summary>
    public override void Reset()
    {
      DrawingCanvas.Children.Clear();
      UpdateCurrentStancePositon(StanceInfo.Default);
      LeftFoot.Visibility = Visibility.Hidden;
      RightFoot.Visibility = Visibility.Hidden;

      m_COGLineList = new List<LineTime>();

      LeftFootRectangle.Height = 0;
      RightFootRectangle.Height = 0;
      HeelLabel.Content = "0%";
      ToeLabel.Content = "0%";

      // These fresh zero rotations replace the shared m_FootTransform on the two shapes. The next
      // COG update assigns m_FootTransform back to both.
      ShoeRectangle.RenderTransform = new RotateTransform(0);
      FootPath.RenderTransform = new RotateTransform(0);
      UpdateSensorColors(new int[32, 32]);

      UpdateCurrentStancePositon(CurrentStance);

      // Setting IsChecked raises Checked or Unchecked only when the value changes. Those handlers
      // then show or hide the feet and write the setting back.
      if (SettingsModel.Instance.General.DisplayPressureMapping)
        PressureMappingCheckbox.IsChecked = true;
      else
        PressureMappingCheckbox.IsChecked = false;

      // Heel and toe read "0%", while the stance width and per-foot labels are blanked.
      StanceWidthLabel.Content = string.Empty;
      StanceWidthLabel1.Content = string.Empty;
      LeftFootLabel.Content = string.Empty;
      RightFootLabel.Content = string.Empty;
    }

    /// <summary>
    /// Places the two feet on the canvas from a stance, then fills in the stance-width label and
    /// the six pressure zones on each foot. The cast to StanceInfo throws for any other IStanceInfo
    /// implementation.
    /// </summary>
    private void UpdateCurrentStancePositon(IStanceInfo stance)
    {
      if (stance == null)
        return;

      CurrentStance = (StanceInfo)stance;

      // During Preparation the feet are always placed from the default stance, whatever stance was
      // passed in.
      if (WorkState!=null && WorkState.SystemState == SystemStateEnum.Preparation)
      {
        CurrentStance = StanceInfo.Default;
      }

      // A width of exactly 0 or 65 cm is treated as no usable stance. The feet fade out once and
      // the method returns, leaving the earlier transforms, labels and zone colours as they were.
      if (CurrentStance.StanceWidth.Centimeters == 65 
        || CurrentStance.StanceWidth.Centimeters == 0)
      {
        var storyBoardOut = FindResource("FadeOut") as Storyboard;
        if (storyBoardOut != null && !m_FeetFaded)
        {
          storyBoardOut.Begin();
          m_FeetFaded = true;
        }

        return;
      }

      var storyBoardIn = FindResource("FadeIn") as Storyboard;
      if (storyBoardIn != null && m_FeetFaded)
      {
        storyBoardIn.Begin();
        m_FeetFaded = false;
      }

      // Get plate dimemsions in meters
      SIDistance2D plateDimensions = SettingsModel.Instance.Hardware.ForcePlate.Dimensions;

      // Get canvas dimensions in pixels
      var canvasDimensions = new Point(
                                       DrawingCanvas.ActualWidth,
                                       DrawingCanvas.ActualHeight);

      // Calculate ratio between plate dimensions and canvas dimensions
      var dimensionRatio = new Point(
                                     canvasDimensions.X/plateDimensions.X.Meters,
                                     canvasDimensions.Y/plateDimensions.Y.Meters);

      // Both ratios are 0 while the canvas has not been laid out (ActualWidth or ActualHeight is
      // 0), and then nothing is placed.
      if (dimensionRatio.X != 0 && dimensionRatio.Y != 0)
      {
        // Ratio of X positions is as follows:
        // Stance will be from 0cm to 65.cm
        // CurrentStance.LeftFoot.Centre.X.Meters is from 0m to 0.65m
        // canvasDimensions.X is width of canvas in pixels
        // ratio = canvasDimensions.X / plate width (65cm)
        // Therefore the following equation can be used

        var leftX = CurrentStance.LeftFoot.Centre.X.Meters*dimensionRatio.X;
        // Canvas Y grows downwards, so the plate Y is subtracted from the canvas height, with a
        // further 3 px shift. Example: canvas 400 px, plate 0.4 m (1000 px/m), centre Y 0.1 m
        // gives 400-100-3 = 297 px.
        double leftY = canvasDimensions.Y - CurrentStance.LeftFoot.Centre.Y.Meters*dimensionRatio.Y +
                       (-3);

        var rightX = CurrentStance.RightFoot.Centre.X.Meters*dimensionRatio.X;
        double rightY = canvasDimensions.Y - CurrentStance.RightFoot.Centre.Y.Meters*dimensionRatio.Y +
                        (-3);

        // Both feet are centred using LeftFoot's size. The offsets therefore agree only while both
        // foot elements have the same size.
        rightX -= LeftFoot.ActualWidth/2;
        rightY -= LeftFoot.ActualHeight/2;
        leftX -= LeftFoot.ActualWidth/2;
        leftY -= LeftFoot.ActualHeight/2;

        // A left X of exactly 0 after centring stops the update here, before any transforms,
        // labels or zone colours change.
        if (leftX == 0)
          return;

        // The foot is rotated first and translated second, so it turns about its render origin
        // before being moved. The angle is negated because positive WPF angles turn clockwise.
        var leftFootTransformGroup = new TransformGroup();
        leftFootTransformGroup.Children.Add(new RotateTransform(CurrentStance.LeftFoot.Angle*-1));
        leftFootTransformGroup.Children.Add(new TranslateTransform(leftX, leftY));

        LeftFoot.RenderTransform = leftFootTransformGroup;

        var rightFootTransformGroup = new TransformGroup();
        rightFootTransformGroup.Children.Add(new RotateTransform(CurrentStance.RightFoot.Angle*-1));
        rightFootTransformGroup.Children.Add(new TranslateTransform(rightX, rightY));

        RightFoot.RenderTransform = rightFootTransformGroup;

        // The width is rounded to 2 decimals and then shown as a whole number. Example: 31.46
        // gives "31 cm", or about 12.39 in shown as "12 in".
        double width = Math.Round(CurrentStance.StanceWidth.Centimeters, 2);
        if (SettingsModel.Instance.General.Units == UnitSystem.Metric)
          StanceWidthLabel.Content = string.Format("{0:0}", width) + " cm";
        else
          StanceWidthLabel.Content = string.Format("{0:0}", UnitConverter.ConvertDistanceFromSIToImperial(width,
                                                                                                           SIUnitTypes.Centimeter,
                                                                                                           ImperialUnitTypes
                                                                                                             .Inch)) +
                                     " in";

        // Each foot has six zones mapped to four fills: High is deep orange, Medium is light
        // orange, Low is pale, and anything else is white. These switches read the stance
        // argument, not CurrentStance, so in Preparation the zone colours still come from the
        // passed-in stance.
        switch (stance.LeftFootPressure.LeftFront)
        {
          case FootPressureLevel.High:
            Left_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.LeftFootPressure.RightFront)
        {
          case FootPressureLevel.High:
            Left_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.LeftFootPressure.LeftMiddle)
        {
          case FootPressureLevel.High:
            Left_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.LeftFootPressure.RightMiddle)
        {
          case FootPressureLevel.High:
            Left_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.LeftFootPressure.LeftBack)
        {
          case FootPressureLevel.High:
            Left_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.LeftFootPressure.RightBack)
        {
          case FootPressureLevel.High:
            Left_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Left_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Left_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Left_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }
 
        //Right Foot
        switch (stance.RightFootPressure.LeftFront)
        {
          case FootPressureLevel.High:
            Right_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_LeftFront.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.RightFootPressure.RightFront)
        {
          case FootPressureLevel.High:
            Right_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_RightFront.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }
        switch (stance.RightFootPressure.LeftMiddle)
        {
          case FootPressureLevel.High:
            Right_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_LeftMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.RightFootPressure.RightMiddle)
        {
          case FootPressureLevel.High:
            Right_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_RightMiddle.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }

        switch (stance.RightFootPressure.LeftBack)
        {
          case FootPressureLevel.High:
            Right_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_LeftBack.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }
        switch (stance.RightFootPressure.RightBack)
        {
          case FootPressureLevel.High:
            Right_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 125, 0));
            break;
          case FootPressureLevel.Medium:
            Right_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 177, 102));
            break;
          case FootPressureLevel.Low:
            Right_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 229, 204));
            break;
          default:
            Right_RightBack.Fill = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            break;
        }
      }
    }

    /// <summary>
    /// Chooses each spot's band from its raw value: 300 or less hides it, 301-800 gives brush 1,
    /// 801-1300 brush 2, 1301-1800 brush 3, and above 1800 brush 4. For example, 1000 gives brush
    /// 2. The array must be at least 32x32.
    /// </summary>
    private void UpdateSensorColors(int[,] rawData)
    {
      for (int row = 0; row < 32; row++)
      {
        for (int col = 0; col < 32; col++)
        {
          int val = rawData[row, col];
          if (val <= 300)
          {
            m_sensorArray[row, col].Visibility = Visibility.Collapsed;
          }
          else
          {
            m_sensorArray[row, col].Visibility = Visibility.Visible;
            if (val <= 800)
              m_sensorArray[row, col].Fill = _sensorBrush_1;
            else if (val <= 1300)
              m_sensorArray[row, col].Fill = _sensorBrush_2;
            else if (val <= 1800)
              m_sensorArray[row, col].Fill = _sensorBrush_3;
            else
              m_sensorArray[row, col].Fill = _sensorBrush_4;
          }
        }
      }
    }

    /// <summary>
    /// Draws the COG path for the current take as line segments on DrawingCanvas and records each
    /// segment in m_COGLineList. The null checks run on the argument, but the data is read from
    /// CurrentTakeAnalysis; PreparePlayback passes CurrentTakeAnalysis, so they are the same object
    /// there.
    /// </summary>
    private void LoadCOGPathData(SwingAnalysis analysis)
    {
      if (analysis != null &&
          analysis.DataView != null &&
          analysis.DataView.CentreOfGravity != null &&
          analysis.DataView.CentreOfGravity.Count > 0)
      {
        // Shifts key-point times onto the COG sample timeline. Example: 3 s captured before impact
        // and impact at 2.5 s give an offset of 0.5 s. A take-away at 1.0 s then gives a window of
        // 1.0 to 3.5 s, with 0.5 s of margin on each side.
        TimeSpan armsDownDataOffset = SettingsModel.Instance.Capture.TakeDurationBeforeImpact -
                                      analysis.KeyPoints.Impact;

        // Emptying the list does not remove lines from an earlier load from the canvas; only Reset
        // clears the canvas.
        m_COGLineList.Clear();


        var cogview = CurrentTakeAnalysis.DataView.CentreOfGravity;
        var vectorX = cogview.COGDistanceX;
        var vectorY = cogview.COGDistanceY;
        Point? _firstPoint = null;

        _startOfCogData = CurrentTakeAnalysis.KeyPoints.StartOfTakeAway + armsDownDataOffset - TimeSpan.FromSeconds(0.5);
        _endOfCogData = CurrentTakeAnalysis.KeyPoints.Impact + armsDownDataOffset + TimeSpan.FromSeconds(0.5);

        var vectorxfordrawing = new DataVector();
        var vectoryfordrawing = new DataVector();
        
        // The window is inclusive at both ends and is applied to X and Y separately.
        foreach (var infoX in vectorX)
        {
          if (infoX.Time >= _startOfCogData && infoX.Time <= _endOfCogData)
          {
            vectorxfordrawing.Add(infoX);
          }
        }

        foreach (var infoY in vectorY)
        {
          if (infoY.Time >= _startOfCogData && infoY.Time <= _endOfCogData)
          {
            vectoryfordrawing.Add(infoY);
          }
        }

        // X and Y samples are paired by index, so both filtered vectors must hold the same samples
        // in the same order. n samples produce n-1 segments, and a single sample produces none.
        for (int i = 1; i < vectorxfordrawing.Count; i++)
        {
          DataInfo lastValueX = vectorxfordrawing[i - 1];
          DataInfo lastValueY = vectoryfordrawing[i - 1];
          DataInfo currentValueX = vectorxfordrawing[i];
          DataInfo currentValueY = vectoryfordrawing[i];

          // Get plate dimemsions in meters
          SIDistance2D plateDimensions = SettingsModel.Instance.Hardware.ForcePlate.Dimensions;

          // Get canvas dimensions in pixels
          var canvasDimensions = new Point(
                                           DrawingCanvas.ActualWidth,
                                           DrawingCanvas.ActualHeight);

          // Calculate ratio between plate dimensions and canvas dimensions
          var dimensionRatio = new Point(
                                         canvasDimensions.X/plateDimensions.X.Meters,
                                         canvasDimensions.Y/plateDimensions.Y.Meters);


          // Metres become pixels by multiplying by the ratio. Y is not flipped here, which matches
          // how UpdateCurrentCOGPosition places the marker.
          double x1 = lastValueX.Value*dimensionRatio.X;
          double y1 = lastValueY.Value*dimensionRatio.Y;
          double x2 = currentValueX.Value*dimensionRatio.X;
          double y2 = currentValueY.Value*dimensionRatio.Y;

          var accuracyLine = new Line
                               {
                                 X1 = x1,
                                 Y1 = y1,
                                 X2 = x2,
                                 Y2 = y2,
                                 Opacity = 0.6,
                                 Stroke = m_CogLineInactiveColor,
                                 StrokeThickness = 3
                               };

          if (_firstPoint == null)
            _firstPoint = new Point(x1, y1);

          // A segment carries its end sample's time, so playback marks it as passed once the
          // current time reaches that sample.
          var lineEntry = new LineTime { DrawLine = accuracyLine, Time = vectorxfordrawing[i].Time };


          DrawingCanvas.Children.Add(accuracyLine);
          m_COGLineList.Add(lineEntry);
        }

        // The marker starts at the first point of the path without the half-size centring used
        // later. With no segments, tTransform keeps whatever value it had before.
        if (_firstPoint != null)
        {
          tTransform = new TranslateTransform(_firstPoint.Value.X, _firstPoint.Value.Y);
        }

        if (COGEllipse.RenderTransform != tTransform)
          COGEllipse.RenderTransform = tTransform;
      }
    }

    /// <summary>
    /// Updates the box for a playback time. Time zero fades the feet out and drops the stance. The
    /// COG view then moves the marker, and the pressure-pad sample nearest the given time places
    /// the feet and, with the overlay on, repaints the sensors.
    /// </summary>
    public override void PlaybackPositionChanged(TimeSpan time)
    {
      if (time.TotalMilliseconds == 0)
      {

        var sb = FindResource("FadeOut") as Storyboard;
        if (sb != null && !m_FeetFaded)
        {
          sb.Begin();
          m_FeetFaded = true;
        }

        CurrentStance = null;
      }

      if (CurrentTakeAnalysis.DataView.CentreOfGravity != null)
      {
        var cogData = CurrentTakeAnalysis.DataView.CentreOfGravity;
        UpdateCurrentCOGPosition(cogData, time);
      }
      if (CurrentTakeAnalysis.DataView.PressurePad != null)
      {
        CurrentStance = (StanceInfo) PressurePadView.FindTimeSample(time, CurrentTakeAnalysis.DataView.PressurePad.Samples);
        UpdateCurrentStancePositon(CurrentStance);
        if (PressureMappingCheckbox.IsChecked.Value && CurrentStance.RawData != null)
        {
          UpdateSensorColors(CurrentStance.RawData.Data);
        }
      }
    }

    /// <summary>
    /// The box has data only when there is an analysis with a data view whose force-plate flag is
    /// set.
    /// </summary>
    protected override bool IsDataOK()
    {
      return
        CurrentTakeAnalysis != null &&
        CurrentTakeAnalysis.DataView != null &&
        CurrentTakeAnalysis.DataView.IsForcePlateOK;
    }

    /// <summary>
    /// Colours the marker yellow inside the path window and gray outside it, or always yellow in
    /// Live. The rest runs only when the timestamp lies between the first and last LeftFootPercent
    /// samples; it then updates the bars and labels, the foot tilt, the segment colours and the
    /// marker position.
    /// </summary>
    private void UpdateCurrentCOGPosition(CentreOfGravityView cogData,
                                          TimeSpan currentTimestamp)
    {
      if (currentTimestamp >= _startOfCogData && currentTimestamp <= _endOfCogData)
      {
        COGEllipse.Fill = Brushes.Yellow;
      }
      else
      {
        COGEllipse.Fill = Brushes.Gray;
      }

      if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Live)
      {
        COGEllipse.Fill = Brushes.Yellow;
      }

      if (currentTimestamp >= cogData.LeftFootPercent.FirstElement.Time)
      {
        if (currentTimestamp <= cogData.LeftFootPercent.LastElement.Time)
        {
          DataInfo currentLeftFootData = cogData.LeftFootPercent.GetFirstAfter(
              currentTimestamp);

          DataInfo currentRightFootData = cogData.RightFootPercent.GetFirstAfter(
              currentTimestamp);

          DataInfo currentHeelData = cogData.HeelPercent.GetFirstAfter(
              currentTimestamp);

          DataInfo currentToeData = cogData.ToePercent.GetFirstAfter(
              currentTimestamp);

          // Bar heights use the percentage directly as pixels, so 42% makes a 42 px bar.
          LeftFootRectangle.Height = Convert.ToDouble(currentLeftFootData.Value);
          RightFootRectangle.Height = Convert.ToDouble(currentRightFootData.Value);
          LeftFootLabel.Content = currentLeftFootData.Value + "%";
          RightFootLabel.Content = currentRightFootData.Value + "%";
          HeelLabel.Content = currentHeelData.Value + "%";
          ToeLabel.Content = currentToeData.Value + "%";
          var currentCOG = cogData.COGPercentY.GetFirstAfter(
              currentTimestamp);

          int maximumToeAngle = 20; // hard coded for angle that turns with 100% on toe, minimises the pre-calulations for anticipated range.
          double ratio = maximumToeAngle/100d;
          // With a ratio of 0.2, a forward COG of 50% tilts the foot 10 degrees and 100% tilts it
          // 20 degrees.
          m_FootTransform.Angle = currentCOG.Value*ratio;
          ShoeRectangle.RenderTransform = m_FootTransform;
          FootPath.RenderTransform = m_FootTransform;

          // Each call recolours every segment: black and fully opaque once its time has passed,
          // white at 0.6 opacity otherwise.
          if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Playback &&
              m_COGLineList != null)
          {
            foreach (LineTime lt in m_COGLineList)
            {
              if (lt.Time <= currentTimestamp)
              {
                if (lt.DrawLine.Opacity != 1)
                  lt.DrawLine.Opacity = 1;
                lt.DrawLine.Stroke = m_CogLineActiveColor;
              }
              else
              {
                if (lt.DrawLine.Opacity != 0.6)
                  lt.DrawLine.Opacity = 0.6;
                lt.DrawLine.Stroke = m_CogLineInactiveColor;
              }
            }
          }

          if (cogData.COGDistanceX != null && cogData.COGDistanceX.Count > 0)
          {
            // The pixel ratio below is per metre, so any other unit is rejected with an exception.
            if (cogData.COGDistanceX.FirstElement.Unit != SIUnitTypes.Meter)
              throw new Exception("Unit of type meter was assumed.");

            DataInfo currentCOGDataX = cogData.COGDistanceX.GetFirstAfter(currentTimestamp);

            DataInfo currentCOGDataY = cogData.COGDistanceY.GetFirstAfter(currentTimestamp);
            // Outside the drawn window the marker is held at the window's first or last sample, so
            // it stays on the path. In the Live state it always follows the given sample.
            bool isLive = StateModel.Instance.Workspace.SystemState == SystemStateEnum.Live;
            if (!isLive && currentTimestamp < _startOfCogData)
            {
              currentCOGDataX = cogData.COGDistanceX.GetFirstAfter(_startOfCogData);
              currentCOGDataY = cogData.COGDistanceY.GetFirstAfter(_startOfCogData);
            }
            if (!isLive && currentTimestamp > _endOfCogData)
            {
              currentCOGDataX = cogData.COGDistanceX.GetFirstAfter(_endOfCogData);
              currentCOGDataY = cogData.COGDistanceY.GetFirstAfter(_endOfCogData);
            }
            // Get plate dimemsions in meters
            SIDistance2D plateDimensions = SettingsModel.Instance.Hardware.ForcePlate.Dimensions;

            // Get canvas dimensions in pixels
            var canvasDimensions = new Point(
                                             DrawingCanvas.ActualWidth,
                                             DrawingCanvas.ActualHeight);

            // Calculate ratio between plate dimensions and canvas dimensions
            var dimensionRatio = new Point(
                                           canvasDimensions.X/plateDimensions.X.Meters,
                                           canvasDimensions.Y/plateDimensions.Y.Meters);

            // The marker is centred on the sample by subtracting half its rendered size, which is
            // 0 before layout.
            if (dimensionRatio.X != 0 && dimensionRatio.Y != 0)
            {
              tTransform = new TranslateTransform(currentCOGDataX.Value*dimensionRatio.X - COGEllipse.ActualWidth/2,
                                                  currentCOGDataY.Value*dimensionRatio.Y -
                                                  COGEllipse.ActualHeight/2);

              if (COGEllipse.RenderTransform != tTransform)
                COGEllipse.RenderTransform = tTransform;
            }
          }
        }
      }
    }

    /// <summary>
    /// With the overlay on, only the sensor map is repainted. Otherwise a positive stance width
    /// places the feet, and any other width falls back to the default stance.
    /// </summary>
    public override void LiveTactilusDataUpdated(IStanceInfo stanceInfo)
    {
      if (PressureMappingCheckbox.IsChecked.Value)
      {
        if (stanceInfo != null && stanceInfo.RawData != null)
        {
          UpdateSensorColors(stanceInfo.RawData.Data);
        }
      }
      else
      {
        if (stanceInfo.StanceWidth.Centimeters > 0)
        {
          UpdateCurrentStancePositon(stanceInfo);
        }
        else
        {
          UpdateCurrentStancePositon(StanceInfo.Default);
        }
      }
    }

    /// <summary>
    /// Reading under SyncRoot keeps the live view from being changed, by code that takes the same
    /// lock, while it is checked and read. Every series must be non-empty, and the marker is moved
    /// to the latest X sample's time.
    /// </summary>
    public override void LiveForcePlateDataUpdated()
    {
      lock (AnalysisModel.Instance.LiveForcePlateDataView.SyncRoot)
      {
        var data = AnalysisModel.Instance.LiveForcePlateDataView.CentreOfGravity;
        if (data == null ||
            data.Count == 0 ||
            data.COGPercentX.Count == 0 ||
            data.LeftFootPercent.Count == 0 ||
            data.RightFootPercent.Count == 0 ||
            data.ToePercent.Count == 0 ||
            data.HeelPercent.Count == 0 ||
            data.COGDistanceX.Count == 0 ||
            data.COGDistanceY.Count == 0 ||
            data.COGPercentX.Count == 0 ||
            data.COGPercentY.Count == 0)
          return;

        UpdateCurrentCOGPosition(data, data.COGDistanceX.LastElement.Time);
      }
    }

    /// <summary>
    /// Adds the marker in live mode with Z-index 99, so it draws above everything else on the
    /// canvas.
    /// </summary>
    public override void PrepareLive()
    {
      DrawingCanvas.Children.Add(COGEllipse);
      Canvas.SetZIndex(COGEllipse, 99);
      COGEllipse.Fill = Brushes.Yellow;

      // With a nullable bool, !null is null and null == true is false, so the feet are shown only
      // when IsChecked is exactly false.
      if (!PressureMappingCheckbox.IsChecked == true)
      {
        LeftFoot.Visibility = Visibility.Visible;
        RightFoot.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// The marker starts gray, since the time is outside the path window until playback updates it.
    /// The path is loaded after the marker has been added.
    /// </summary>
    public override void PreparePlayback()
    {
      COGEllipse.Fill = Brushes.Gray;
      DrawingCanvas.Children.Add(COGEllipse);
      Canvas.SetZIndex(COGEllipse, 99);
      LoadCOGPathData(CurrentTakeAnalysis);

      if (!PressureMappingCheckbox.IsChecked == true)
      {
        LeftFoot.Visibility = Visibility.Visible;
        RightFoot.Visibility = Visibility.Visible;
      }
    }
  }
}
