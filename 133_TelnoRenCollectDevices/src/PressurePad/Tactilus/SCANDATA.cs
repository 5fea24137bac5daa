/*
 * Holds one pressure scan as one 16-bit word per cell, framed by a sync word before and after,
 * with byte and short array fields placed at the same offset.
 */
using System;
using TelnoRen.Services.Logging;
using TelnoRen.Common;
using System.Runtime.InteropServices;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Utilities.Math;

namespace TelnoRen.Collect.Devices.PressurePad.Tactilus
{
    [StructLayout(LayoutKind.Explicit)]
    public struct SCANDATA
    {
        [FieldOffset(0)]
        public byte[] buffer;
        [FieldOffset(0)]
        public short[] buffer2;

        public SCANDATA(bool doInit, int rows, int cols)
        {
            //reserve 2 16bit words for syncs
            this.buffer = new byte[((rows * cols) + 2) * 2];
            // For 2 rows by 3 columns this is 2 * 3 + 2 = 8 words, and the byte array above is 16
            // bytes.
            this.buffer2 = new short[(rows * cols) + 2];
            if (doInit == true)
            {
                for (int i = 0; i < this.buffer.Length; ++i)
                {
                    this.buffer[i] = 0;
                }

                for (int i = 0; i < this.buffer2.Length; ++i)
                {
                    this.buffer2[i] = 0;
                }
            }
        }

        /// <summary>
        /// Both sync getters read buffer2, so on a default struct, where buffer2 is null, they
        /// throw.
        /// </summary>
        public System.Int16 presync { get { return buffer2[0]; } }
        public System.Int16 postsync { get { return buffer2[buffer2.Length - 1]; } }

    }
}
