using System;
using DirectShowLib;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.MediaLooks;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph
{
    /// <summary>
    /// The video converter step of a graph: one MediaLooks video converter filter that resizes the
    /// video (Resize) and handles interlaced input (InputInterlacedMode). Create makes the filter,
    /// Render adds it behind a source filter and returns it as the new source, Derender takes it out
    /// of the graph again and Destroy releases it.
    /// </summary>
    public class DSFilterVideoConverter
    {
        private IBaseFilter _cConverterFilter;
        private IGraphBuilder _graphBuilder;

        /// <summary>
        /// Whether interlaced input is turned into progressive frames when the converter also
        /// resizes; without a resize, interlaced input is always processed.
        /// </summary>
        public bool Deinterlace { get; set; }

        /// <summary>How the converter's input is interlaced.</summary>
        public VideoInterlacedMode InputInterlacedMode { get; set; }

        /// <summary>The output size; none (or null) keeps the input size.</summary>
        public VideoResizeInfo Resize { get; set; }

        /// <summary>True when Resize asks for another output size.</summary>
        public bool DoResize()
        {
            return Resize != null && Resize.VideoResizeSizeType != VideoResizeSizeTypeEnum.None
                   && Resize.ResizeWidth > 0 && Resize.ResizeHeight > 0;
        }

        /// <summary>True when the interlaced input is to be processed.</summary>
        private bool DoDeinterlace()
        {
            return InputInterlacedMode != VideoInterlacedMode.No && (Deinterlace || !DoResize());
        }

        /// <summary>
        /// True when the converter has anything to do: a resize or interlaced input.
        /// </summary>
        public bool UseProcessingFilter()
        {
            return DoResize() || InputInterlacedMode != VideoInterlacedMode.No;
        }

        /// <summary>Creates the converter filter (not yet in a graph).</summary>
        public void Create()
        {
            if (_cConverterFilter == null)
                _cConverterFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.MLVidConverter);
        }

        /// <summary>
        /// Adds the converter to the graph, connects output pin sourcePin of the source to it (with
        /// the media type, when given), sets it up for the connected input and returns it as the
        /// filter the rest of the graph connects to.
        /// </summary>
        public IBaseFilter Render(IGraphBuilder graphBuilder, ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter source, int sourcePin = 0, AMMediaType mediaType = null)
        {
            Create();
            int hr = DSUtilities.AddFilter(graphBuilder, _cConverterFilter);
            DsError.ThrowExceptionForHR(hr);
            _graphBuilder = graphBuilder;
            hr = DSUtilities.TryConnectDirectVideo(captureGraphBuilder2, source, _cConverterFilter, sourcePin, 0, mediaType);
            DsError.ThrowExceptionForHR(hr);
            Configure(source, sourcePin);
            return _cConverterFilter;
        }

        private void Configure(IBaseFilter source, int sourcePin)
        {
            var converter = (IVideoConverter2)_cConverterFilter;
            CONVERTER_PROPS2 props;
            int hr = converter.GetConversionProps2(out props);
            DsError.ThrowExceptionForHR(hr);

            if (DoDeinterlace())
            {
                props.eInterlaceIn = InterlaceOf(InputInterlacedMode);
                props.eInterlaceOut = eVCInterlace.eVCI_Progressive;
                props.eFieldProcess = FieldProcessOf(InputInterlacedMode);
            }
            else
            {
                props.eFieldProcess = eVCFieldProcess.eVCFP_None;
            }

            if (DoResize())
            {
                int width, height;
                if (Resize.VideoResizeSizeType == VideoResizeSizeTypeEnum.Percentage)
                {
                    using (var input = DSUtilities.GetConnectionMediaType(source, PinDirection.Output, sourcePin))
                    {
                        width = (int)Math.Round(input.Width * Resize.ResizeWidth / 100.0);
                        height = (int)Math.Round(input.Height * Resize.ResizeHeight / 100.0);
                    }
                }
                else
                {
                    width = (int)Math.Round(Resize.ResizeWidth);
                    height = (int)Math.Round(Resize.ResizeHeight);
                }
                props.szOutput = new tagSIZE { cx = width, cy = height };
            }

            // Every field of props holds a value the filter gave or one set above, so all are
            // applied.
            int mask = -1;
            hr = converter.SetConversionProps2(ref props, ref mask);
            DsError.ThrowExceptionForHR(hr);
        }

        private static eVCInterlace InterlaceOf(VideoInterlacedMode mode)
        {
            switch (mode)
            {
                case VideoInterlacedMode.YesField1:
                case VideoInterlacedMode.MaskOnlyFields:
                    return eVCInterlace.eVCI_Field1First;
                case VideoInterlacedMode.YesField2:
                    return eVCInterlace.eVCI_Field2First;
                default:
                    return eVCInterlace.eVCI_Auto;
            }
        }

        private static eVCFieldProcess FieldProcessOf(VideoInterlacedMode mode)
        {
            switch (mode)
            {
                case VideoInterlacedMode.YesField1:
                case VideoInterlacedMode.MaskOnlyFields:
                    return eVCFieldProcess.eVCFP_FirstField;
                case VideoInterlacedMode.YesField2:
                    return eVCFieldProcess.eVCFP_SecondField;
                default:
                    return eVCFieldProcess.eVCFP_None;
            }
        }

        /// <summary>Takes the converter out of the graph it was rendered into; it stays created.</summary>
        public void Derender()
        {
            if (_graphBuilder != null && _cConverterFilter != null)
            {
                _graphBuilder.RemoveFilter(_cConverterFilter);
            }
            _graphBuilder = null;
        }

        /// <summary>Takes the converter out of its graph and releases it.</summary>
        public void Destroy()
        {
            Derender();
            ComUtils.ReleaseComObject(ref _cConverterFilter);
        }
    }
}
