namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Size options for a data box.
/// </summary>
public enum DataBoxLayout
{
    Small,
    Medium,
    Large,

    // Layouts the current data-box slots choose per view mode (071 DataBoxSlotVM) and the boxes
    // test (071 DataBoxShaftFittingVM shows its large form for Default/Secondary; DataBoxErrorVM
    // reports Classic).
    Default,
    Secondary,
    Classic,
    KeyMetrics,
    GraphsLarge,
    // The preview box of the sensor plate configuration dialog (021 SensorPlateConfigurationDialogVM).
    Stat2
}
