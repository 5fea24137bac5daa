/*
 * Pairs a force sample with a layout device id and that device's anchor rectangle.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Utilities.Geometry;
using System;

namespace TelnoRen.Model.Interfaces.Analysis;
public record struct ForceSampleWithLayout(ForceSample Force, Guid LayoutDeviceId, RectWithUnits LayoutAnchor);
