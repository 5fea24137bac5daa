/*
 * Marker attribute with no members; LinkerPreserve is tagged with it.
 */
using System;

namespace MotionCatalyst;

public class PreserveAttribute : Attribute { }
