/*
 * Contract for a disposable plate mask detector. Given an image and a RectangleF box, it yields
 * one SAMResult and reports its encoder and decoder versions separately.
 */
using System;
using System.Drawing;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core.ML;

public interface IPlateMaskDetectorService : IDisposable
{
	SAMResult Detect(Ref<NativeImage> image, RectangleF boundingBox, SAMDetectConfiguration detectConfiguration);
	string ModelName { get; }
	string Backbone { get; }
	int BatchSize { get; }
	string? EncoderVersion { get; }
	string? DecoderVersion { get; }
}
