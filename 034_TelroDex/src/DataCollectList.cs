using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace TelroDex
{
    /// <summary>
    ///  Layout of the native channel data block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 132)]
    internal unsafe struct torbetro_ChannelData
    {
        /// <summary>
        /// 4-byte int layout of the channel name.
        /// </summary>
        private Int32 _channelNamePtr;

        /// <summary>
        /// Layout of the array [0..31] of channel floats ( 4 * 32 = 128 bytes )
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Just reserves the memory need by torbetro_InternalDevice.channelData")]
        private fixed float _data[32];
    }
    /// <summary>
    /// Fixed 16-byte block; only the first 8 bytes hold the tick count, the remaining 8 are
    /// reserved so the managed size matches the native one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 16)]
    internal unsafe struct torbetro_AdditionalData
    {
        /// <summary>
        /// The ticks since begin of increase counter.
        /// </summary>
        private Int64 _ticksSinceBegin;
    };
}
