/*
 * One timed measurement value with its unit.
 */
namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public readonly record struct LegacyV1_DataInfo(double Value, LegacyV1_SIUnitTypes Unit, TimeSpan Time);
