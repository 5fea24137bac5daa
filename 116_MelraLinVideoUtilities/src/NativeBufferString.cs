/*
 * Encodes a string once and keeps the bytes in a NativeArrayGCRef so native code can read them
 * through a raw pointer until Dispose.
 */
using System;
using System.Text;

namespace MelraLin.Video.Utilities
{
    public class NativeBufferString : IDisposable
    {
        private byte[] _strBytes;
        private readonly NativeArrayGCRef<byte> _nativeBuffer;

        public NativeBufferString(string str, Encoding encoding = null)
        {
            if (encoding == null)
            {
                // With ASCII, any character outside 0 to 127 is encoded as '?'.
                encoding = Encoding.ASCII;
            }
            _strBytes = encoding.GetBytes(str);
            _nativeBuffer = new NativeArrayGCRef<byte>(_strBytes);
        }

        public unsafe sbyte* BufPtr => (sbyte*) _nativeBuffer.BufPtr;

        /// <summary>
        /// Counts only the encoded bytes, since GetBytes appends no terminating zero.
        /// </summary>
        public int BufSize => _strBytes.Length;

        public void Dispose()
        {
            _nativeBuffer.Dispose();
            _strBytes = null;
        }
    }
}
