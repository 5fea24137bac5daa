/*
 * Display options for force vectors, meaning which overlays show live and in playback, the three
 * vector colours and the arrow size. GeneralSettings creates one for its ForceVectors property.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;

namespace MotionCatalyst.Settings.Program;

public sealed class ForceVectorSettings
{
    public ForceVectorSettings()
    {
        // Defaults show combined vectors and the coordinate system both live and in playback;
        // per-foot forces, decomposition, moment arm, line of action and distance labels start
        // hidden.
        ShowForceVectorsLive = true;
        ShowForceVectorsPlayback = true;
        ShowForcesCombined = true;
        ShowForcesPerFoot = false;
        ShowCoordinateSystem = true;
        ShowForceVectorDecomposition = false;
        ShowMomentArm = false;
        ShowLineOfAction = false;
        ShowDistanceLabel = false;
        VectorCombinedColor = Color.Green;
        VectorBackColor = Color.Red;
        VectorFrontColor = Color.MediumBlue;
        DataVisualsArrowSizeEnum = DataVisualsArrowSizeEnum.Medium;
    }

    /// <summary>
    /// The constructor never sets this obsolete flag, so it stays false unless a caller or loaded
    /// data sets it.
    /// </summary>
    [Obsolete("Use ShowForceVectorsLive or ShowForceVectorsPlayback instead")]
    public bool ShowForceVectors { get; set; }
    public bool ShowForceVectorsLive { get; set; }
    public bool ShowForceVectorsPlayback { get; set; }
    public bool ShowForcesPerFoot { get; set; }
    public bool ShowForcesCombined { get; set; }
    public bool ShowCoordinateSystem { get; set; }
    public bool ShowForceVectorDecomposition { get; set; }
    public bool ShowMomentArm { get; set; }
    public bool ShowLineOfAction { get; set; }
    public bool ShowDistanceLabel { get; set; }
    /// <summary>
    /// Colours start as green for combined, medium blue for front and red for back.
    /// </summary>
    public Color VectorCombinedColor { get; set; }
    public Color VectorFrontColor { get; set; }
    public Color VectorBackColor { get; set; }
    public DataVisualsArrowSizeEnum DataVisualsArrowSizeEnum { get; set; }
}
