using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder;

/// <summary>
/// Provides functionality to filter and process FFmpeg bitstream data using a specified bitstream filter.
/// </summary>
/// <remarks>Bitstream filters are used to modify or transform media bitstreams, such as
/// fixing codec-specific behaviors or converting between formats. This class wraps unmanaged FFmpeg resources and
/// should be disposed to release those resources. Typical usage involves configuring input parameters, sending packets
/// for processing, and receiving filtered output packets.</remarks>
public sealed unsafe class FFBitStreamFilter : IDisposable
{
    private AVBSFContext* _avbsfContext;
    private bool _isDisposed;

    /// <summary>
    /// Input codec parameters and the input time base must be set between av_bsf_alloc and
    /// av_bsf_init. Once init has run, they have no further effect.
    /// </summary>
    public FFBitStreamFilter(string bitstreamFilterName, AVRational? timeBaseIn = null, AVCodecParameters? codecParametersIn = null)
    {
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_bsf_alloc(ffmpeg.av_bsf_get_by_name(bitstreamFilterName), ref _avbsfContext));

        if (codecParametersIn is AVCodecParameters par)
        {
            // avcodec_parameters_copy copies the parameters, including extradata, into par_in,
            // which belongs to the filter context.
            FFMpegHelper.ThrowExceptionForErr(ffmpeg.avcodec_parameters_copy(_avbsfContext->par_in, &par));
        }

        if (timeBaseIn is not null)
        {
            _avbsfContext->time_base_in = timeBaseIn.Value;
        }


        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_bsf_init(_avbsfContext));
    }

    #region IDisposable Support
    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }

    void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            ffmpeg.av_bsf_free(ref _avbsfContext);
        }
        finally
        {
            _isDisposed = true;
        }
    }

    // override a finalizer only if Dispose(bool disposing) above has code to free unmanaged resources.
    ~FFBitStreamFilter()
    {
        // Do not change this code. Write cleanup code in Dispose(bool isDisposing) above.
        Dispose(isDisposing: false);
    }
    #endregion

    /// <summary>
    /// The output time base and parameters hold meaningful values only after av_bsf_init. par_out
    /// is freed together with the context, so this pointer must not be used after Dispose.
    /// </summary>
    public AVRational TimeBaseOut => _avbsfContext->time_base_out;

    public AVCodecParameters* CodecParametersOut => _avbsfContext->par_out;

    /// <summary>
    /// Receives processed packets from the bitstream filter and passes them to the specified callback.
    /// </summary>
    /// <remarks>This method continuously retrieves packets from the bitstream filter until either no more
    /// packets are available at the moment or the end of the stream is reached. The callback is invoked for each
    /// received packet. Each packet is unreferenced after its callback returns.</remarks>
    /// <param name="callback">The callback to invoke for each received packet.</param>
    /// <returns>A value indicating the result of the receive operation: <see
    /// cref="FFEncoderCodecContext.ReceivePacketResultEnum.NoneAvailableNow"/> if no packet is currently available, or
    /// <see cref="FFEncoderCodecContext.ReceivePacketResultEnum.NoMoreOutput"/> if the end of the stream has been
    /// reached.</returns>
    public FFEncoderCodecContext.ReceivePacketResultEnum Receive(FFEncoderCodecContext.ReceivePacketCallback callback)
    {
        AVPacket packet;
        int result;
        while (true)
        {
            try
            {
                while ((result = ffmpeg.av_bsf_receive_packet(_avbsfContext, &packet)) == 0)
                {
                    // The packet is valid only during the callback. It is unreferenced before the
                    // same struct is filled by the next receive.
                    callback(ref packet);
                    ffmpeg.av_packet_unref(&packet);
                }

                // EAGAIN means the filter needs more input through Send.
                if (result == ffmpeg.AVERROR(ffmpeg.EAGAIN))
                {
                    return FFEncoderCodecContext.ReceivePacketResultEnum.NoneAvailableNow;
                }

                // EOF is returned only after end of stream has been signalled with Flush and all
                // pending output has been drained.
                if (result == ffmpeg.AVERROR_EOF)
                {
                    return FFEncoderCodecContext.ReceivePacketResultEnum.NoMoreOutput;
                }

                FFMpegHelper.ThrowExceptionForErr(result, "avcodec_receive_packet");
            }
            finally
            {
                ffmpeg.av_packet_unref(&packet);
            }
        }
    }

    /// <summary>
    /// Flushes the bitstream filter context to ensure all buffered data is written out.
    /// </summary>
    public void Flush()
    {
        // A null packet marks end of stream. Keep calling Receive until it returns NoMoreOutput to
        // collect the remaining packets.
        Send(null);
    }

    /// <summary>
    /// Sends the specified packet to the bitstream filter for processing.
    /// </summary>
    /// <remarks>If the packet cannot be sent due to an FFmpeg error, an exception is thrown. Ensure that the
    /// bitstream filter is properly initialized before calling this method.</remarks>
    /// <param name="pkt">A pointer to the AVPacket structure containing the data to be filtered. Can be null to signal end of stream.</param>
    public void Send(AVPacket* pkt)
    {
        // On success the filter takes over the packet's data reference. If output is still
        // pending, the library returns AVERROR(EAGAIN), so drain with Receive before sending more.
        FFMpegHelper.ThrowExceptionForErr(ffmpeg.av_bsf_send_packet(_avbsfContext, pkt));
    }
}
