// Stand-in for DirectShowLib (COM interop for DirectShow): file source and file sink filters, the
// filter mapper and the device property interfaces the code queries. There is no DirectShow here, so no
// object implements them.
using System;

namespace DirectShowLib
{
    public interface IFileSourceFilter
    {
        /// <summary>Opens the file as the filter's source; returns an HRESULT.</summary>
        int Load(string pszFileName, AMMediaType pmt);
    }

    public interface IFileSinkFilter
    {
        /// <summary>Sets the file the filter writes to; returns an HRESULT.</summary>
        int SetFileName(string pszFileName, AMMediaType pmt);
    }

    public interface IFilterMapper2
    {
    }

    public interface IAMVideoProcAmp
    {
    }

    public interface IAMAnalogVideoDecoder
    {
    }

    /// <summary>Configures the ASF (Windows Media) writer filter with a Windows Media profile.</summary>
    public interface IConfigAsfWriter
    {
        int ConfigureFilterUsingProfileGuid(Guid guidProfile);

        /// <summary>Takes the profile object (a WindowsMediaLib IWMProfile).</summary>
        int ConfigureFilterUsingProfile(object pProfile);
    }

    /// <summary>Quality statistics of a video renderer (frame rates in hundredths of a frame per second).</summary>
    public interface IQualProp
    {
        int get_FramesDroppedInRenderer(out int pcFrames);

        int get_FramesDrawn(out int pcFramesDrawn);

        int get_AvgFrameRate(out int piAvgFrameRate);

        int get_Jitter(out int iJitter);

        int get_AvgSyncOffset(out int piAvg);

        int get_DevSyncOffset(out int piDev);
    }

    /// <summary>Seeking with a playback speed (the Windows Media ASF reader).</summary>
    public interface IAMExtendedSeeking
    {
        int get_PlaybackSpeed(out double pSpeed);

        int put_PlaybackSpeed(double Speed);
    }
}
