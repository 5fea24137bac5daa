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

    /// <summary>Merit of a registered filter: how readily intelligent connect uses it.</summary>
    public enum Merit
    {
        None = 0,
        DoNotUse = 0x200000,
        Unlikely = 0x400000,
        Normal = 0x600000,
        Preferred = 0x800000
    }

    /// <summary>The registry of filters, searched by pin media types, mediums and categories.</summary>
    public interface IFilterMapper2
    {
        /// <summary>
        /// Enumerates (as monikers) the registered filters with at least the merit given whose pins match the
        /// types, mediums and categories given (null matches anything); returns an HRESULT.
        /// </summary>
        int EnumMatchingFilters(out System.Runtime.InteropServices.ComTypes.IEnumMoniker ppEnum, int dwFlags, bool bExactMatch, Merit dwMerit,
            bool bInputNeeded, int cInputTypes, Guid[] pInputTypes, RegPinMedium? pMedIn, Guid? pPinCategoryIn,
            bool bRender, bool bOutputNeeded, int cOutputTypes, Guid[] pOutputTypes, RegPinMedium? pMedOut, Guid? pPinCategoryOut);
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
