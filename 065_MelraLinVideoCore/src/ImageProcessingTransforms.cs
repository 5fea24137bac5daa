namespace MelraLin.Video.Core
{
    /// <summary>
    /// Describes pre-processed transforms that may have either
    /// been done by the container or by the source of this video file.
    ///
    /// We store these here because we
    /// have several backends that can support the transforms,
    /// and we need to be able to detect if the backend supports
    /// the transforms that this file needs.
    /// </summary>
    public sealed record ImageProcessingTransforms
    {
        /// <summary>
        /// Returns an instance of <see cref="ImageProcessingTransforms"/> that does no processing on the incoming frame.
        /// </summary>
        public static readonly ImageProcessingTransforms Default = new();

        /// <summary>
        /// Optional cropping filter
        /// </summary>
        public VideoCropFilter? CropFilter { get; init; }

        /// <summary>
        /// Custom filter
        /// </summary>
        public string? CustomFilter { get; init; }

        /// <summary>
        /// If set to true, indicates that the custom filter overrides all the remaining
        /// transform values.
        /// </summary>
        public bool CustomFilterOverridesAll { get; init; }

        /// <summary>
        /// Optional deinterlacing filter
        /// </summary>
        public VideoDeinterlaceFilter? DeinterlaceFilter { get; init; }

        /// <summary>
        /// Optional denoising filter
        /// </summary>
        public VideoDenoiseFilter? DenoiseFilter { get; init; }

        /// <summary>
        /// Optional per-chroma guided denoiser.
        /// </summary>
        public VideoDenoiseChromaGuidedFilter? DenoiseChromaGuidedFilter { get; init; }

        /// <summary>
        /// Optional temporal denoising filter that uses the previous and next frames
        /// when they are available.
        /// </summary>
        public VideoTemporalDenoiseFilter? TemporalDenoiseFilter { get; init; }

        /// <summary>
        /// Optional RAW-domain denoising filter — guide-filter denoise on the Bayer mosaic
        /// with edges derived from the green (G) plane. See <see cref="VideoRawDenoiseGreenGuidedFilter"/>.
        /// </summary>
        public VideoRawDenoiseGreenGuidedFilter? RawDenoiseGreenGuidedFilter { get; init; }

        /// <summary>
        /// Optional demosaic filter selector. See <see cref="VideoDemosaicFilter"/>.
        /// </summary>
        public VideoDemosaicFilter? DemosaicFilter { get; init; }

        /// <summary>
        /// Optional colour-correction-matrix filter, applying a 3×3 linear transform per pixel.
        /// See <see cref="VideoColorCorrectionMatrixFilter"/>.
        /// </summary>
        public VideoColorCorrectionMatrixFilter? ColorCorrectionMatrixFilter { get; init; }

        /// <summary>
        /// Optional RAW-domain white-balance filter. Scales each Bayer position by a per-
        /// channel multiplier. Coexists with the RGB-domain <see cref="VideoWhiteBalanceFilter"/>.
        /// </summary>
        public VideoRawWhiteBalanceFilter? RawWhiteBalanceFilter { get; init; }

        /// <summary>
        /// Optional white-balance filter (RGB-domain).
        /// </summary>
        public VideoWhiteBalanceFilter? WhiteBalanceFilter { get; init; }

        /// <summary>
        /// Apply a vertical flip.
        /// </summary>
        public bool Flip { get; init; }

        /// <summary>
        /// Optional gamma filter
        /// </summary>
        public VideoGammaFilter? GammaFilter { get; init; }

        /// <summary>
        /// Optional colour-saturation filter.
        /// </summary>
        public VideoColorSaturationFilter? ColorSaturationFilter { get; init; }

        /// <summary>
        /// Optional tone-map filter.
        /// </summary>
        public VideoToneMapFilter? ToneMapFilter { get; init; }

        /// <summary>
        /// Optional local tone-map filter.
        /// </summary>
        public VideoLocalToneMapFilter? LocalToneMapFilter { get; init; }

        /// <summary>
        /// Apply a horizontal mirror
        /// </summary>
        public bool Mirror { get; init; }

        /// <summary>
        /// Optional rotation filter
        /// </summary>
        public VideoRotateFilter? RotateFilter { get; init; }

        /// <summary>
        /// Optional Canny edge filter
        /// </summary>
        public VideoShowEdgesFilter? ShowEdges { get; init; }

        /// <summary>
        /// Optional unsharp filter
        /// </summary>
        public VideoUnsharpFilter? UnsharpFilter { get; init; }

        /// <summary>
        /// Optional unsharp masking v2.
        /// </summary>
        public VideoUnsharpV2Filter? SharpenUnsharpV2Filter { get; init; }

        /// <summary>
        /// Optional <see cref="VideoGuidedDetailEnhanceFilter"/> — guided-filter detail enhancement.
        /// </summary>
        public VideoGuidedDetailEnhanceFilter? GuidedDetailEnhanceFilter { get; init; }

        /// <summary>
        /// Optional edge-aware sharpening filter.
        /// </summary>
        public VideoAdaptiveEdgeAwareSharpenFilter? AdaptiveEdgeAwareSharpenFilter { get; init; }

        /// <summary>
        /// Optional lens distortion correction.
        /// </summary>
        public LensIntrinsicsCorrectFilter? LensIntrinsicsCorrectFilter { get; init; }

        /// <summary>
        /// Optional grid overlay filter. <see langword="null"/> disables the overlay.
        /// </summary>
        public VideoShowGridFilter? ShowGridFilter { get; init; }

        /// <summary>
        /// Optional fiducial tag detection filter. Null disables detection.
        /// </summary>
        public VideoDetectArucoFilter? DetectAruco { get; init; }

        /// <summary>
        /// Optional swing normalization filter. Null disables normalization (pass-through).
        /// </summary>
        public VideoNormalizationFilter? NormalizationFilter { get; init; }

        /// <summary>
        /// Optional resize filter. Null means no resizing.
        /// </summary>
        public VideoResizeFilter? ResizeFilter { get; init; }

        /// <summary>
        /// Optional affine transform filter. Null means no affine transform.
        /// </summary>
        public VideoWarpAffineTransformFilter? WarpAffineTransformFilter { get; init; }

        /// <summary>
        /// True to request 16-bit half-float intermediate planes instead of the default 8-bit ones.
        /// </summary>
        public bool UseF16Processing { get; init; }

        /// <summary>
        /// Returns true if this instance does no processing.
        /// </summary>
        public bool IsPassthrough =>
            CropFilter is null &&
            CustomFilter is null &&
            DeinterlaceFilter is null &&
            DenoiseFilter is null &&
            DenoiseChromaGuidedFilter is null &&
            TemporalDenoiseFilter is null &&
            RawDenoiseGreenGuidedFilter is null &&
            DemosaicFilter is null &&
            ColorCorrectionMatrixFilter is null &&
            RawWhiteBalanceFilter is null &&
            WhiteBalanceFilter is null &&
            !Flip &&
            GammaFilter is null &&
            ColorSaturationFilter is null &&
            ToneMapFilter is null &&
            LocalToneMapFilter is null &&
            !Mirror &&
            RotateFilter is null &&
            ShowEdges is null &&
            UnsharpFilter is null &&
            SharpenUnsharpV2Filter is null &&
            GuidedDetailEnhanceFilter is null &&
            AdaptiveEdgeAwareSharpenFilter is null &&
            LensIntrinsicsCorrectFilter is null &&
            ShowGridFilter is null &&
            DetectAruco is null &&
            NormalizationFilter is null &&
            ResizeFilter is null &&
            WarpAffineTransformFilter is null;
    }
}
