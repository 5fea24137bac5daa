/*
 * Contract for a disposable plate detector that returns a list of YOLOV4Result boxes for one image
 * under one YOLODetectConfiguration.
 */
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;

namespace MelraLin.Video.Core.ML;

public interface IPlateBoundingBoxDetectorService : IDisposable
{
	IReadOnlyList<YOLOV4Result> Detect(Ref<NativeImage> image, YOLODetectConfiguration detectConfiguration);
	string ModelName { get; }
	int BatchSize { get; }
	string? Version { get; }
}
