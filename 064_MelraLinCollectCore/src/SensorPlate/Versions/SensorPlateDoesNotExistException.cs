/*
 * Sealed exception type that adds nothing beyond the members it inherits from Exception.
 */
using System;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public sealed class SensorPlateDoesNotExistException : Exception
{
}
