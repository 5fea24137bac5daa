/*
 * Handler signature for definition file loading errors; its argument type is
 * ErrorLoadingCalibrationEventArgs.
 */
namespace MelraLin.Collect.Core.PressurePad;

public delegate void ErrorLoadingDefinitionFileEventHandler(object sender, ErrorLoadingCalibrationEventArgs args);
