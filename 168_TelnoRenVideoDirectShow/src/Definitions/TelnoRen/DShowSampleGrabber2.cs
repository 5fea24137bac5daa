using System;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
    /// you must first call marshal pointer and send size to get native data size
    /// http://sourceforge.net/p/directshownet/discussion/104729/thread/b0de9fcd/#8b88
    /// http://directshownet.sourceforge.net/util/custom_marshalers.htm
    public static partial class DShowSampleGrabber2
    {
        #region From DShowNet

        #region class definitions

        /// <summary> 
        /// This is the SampleGrabber2 COM interface.  
        /// </summary> 
        [
        ComImport,
        Guid("A0D50924-879F-47DF-9A1F-2C3F9A0B6EC0"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        SuppressUnmanagedCodeSecurity
        ]
        public interface ISampleGrabber2
        {
            [PreserveSig]
            int SetAcceptedMediaTypes( int numTypes, IntPtr AMMediaTypes );

            [PreserveSig]
            int GetConnectedMediaType( [Out] AMMediaType pSample );

            [PreserveSig]
            int SetCallback( ISampleGrabber2CB pSampleGrabber2 );

            [PreserveSig]
            int SetDeliveryBuffer( IntPtr buffer, int size );
        }

        /// <summary>
        /// Callback for SamplegrabberII
        /// </summary>
        [ComImport,
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("025E97AD-9517-4DD5-8E92-9A4B9B2B30E0"),
        SuppressUnmanagedCodeSecurity]
        public interface ISampleGrabber2CB
        {

            [PreserveSig]
            int SampleCallback(
                IntPtr ptr,
                int size,
                int usedSize,
                ref long startTime,
                ref long endTime,
                ref long mediaStartTime,
                ref long mediaEndTime,
                ref long pinStartTimeOffset,
                bool isDisc,
                bool isSync,
                bool isPreroll,
                IntPtr mType,
                ref bool TypeChanged);
        }

        /// <summary> 
        /// Delegate for native sample callbacks 
        /// </summary> 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SampleCallback(
            IMediaSample pSample,
            ref long StartTime,
            ref long StopTime,
            ref bool TypeChanged
            );
        #endregion
        #endregion

        #region Marshalers

        /// <summary>
        /// Base for custom marshalers. The managed object is kept in m_obj so the calls after the
        /// native call can return it or fill it in.
        /// </summary>
        internal abstract class DsMarshaler : ICustomMarshaler
        {
            public DsMarshaler(string cookie)
            {
                this.m_cookie = cookie;
            }

            #region ICustomMarshaler implementation

            public virtual IntPtr MarshalManagedToNative(object managedObj)
            {
                m_obj = managedObj;
                // The extra 3 bytes together with the floor division by 4 make sure every whole
                // 4-byte word of the data area is zeroed. For three pointers on a 64-bit process
                // that is 24 + 3 = 27 bytes, and 27 / 4 = 6 words, so 24 bytes are cleared. On a
                // 32-bit process it is 15 bytes and 3 words, so 12 bytes are cleared.
                int iLen = GetNativeDataSize() + 3;
                IntPtr IntPtr = Marshal.AllocCoTaskMem(iLen);
                // Zero out the memory
                for (int x = 0; x < iLen / 4; x++)
                {
                    Marshal.WriteInt32(IntPtr, x * 4, 0);
                }
                return IntPtr;
            }

            public abstract int GetNativeDataSize();

            // called just after invoking the COM method.  
            // The IntPtr is the same one that just got returned 
            // from MarshalManagedToNative.  The return value is 
            // unused.
            public virtual object MarshalNativeToManaged(IntPtr pNativeData)
            {
                // The base returns the object it wrapped unchanged.
                return (m_obj);
            }

            public virtual void CleanUpNativeData(IntPtr pNativeData)
            {
                // Only the pointer block from AllocCoTaskMem is freed here.
                if (pNativeData != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pNativeData);
            }

            // release the managed object that we're wrapping.
            public virtual void CleanUpManagedData(object managedObj)
            {
                m_obj = null;
            }
            #endregion
            // What's left to be implemented in subclasses:
            // MarshalNativeToManaged, and GetNativeDataSize.
            protected string m_cookie;
            protected object m_obj;
        }

        // Marshaler for the 'EnumMediaTypes' method of a IEnumMediaTypes interface
        // Marshals an input array of AMMediaTypes to an array of pointers to AMMediaTypes
        internal class EMTMarshaler : DsMarshaler
        {
            public EMTMarshaler(string cookie)
                : base(cookie)
            {
            }

            public override object MarshalNativeToManaged(IntPtr pNativeData)
            {
                // The caller's array is filled in place, and the return value is null. A null
                // native pointer leaves a null entry in the array.
                AMMediaType[] aList = m_obj as AMMediaType[];
                for (int x = 0; x < aList.Length; x++)
                {
                    IntPtr pNew = Marshal.ReadIntPtr(pNativeData, x * IntPtr.Size);
                    if (pNew != IntPtr.Zero)
                    {
                        aList[x] = (AMMediaType)Marshal.PtrToStructure(pNew, typeof(AMMediaType));
                    }
                    else
                    {
                        aList[x] = null;
                    }
                }

                return null;
            }

            /// <summary>
            /// The native block is one pointer per array element, so its size depends on
            /// IntPtr.Size.
            /// </summary>
            public override int GetNativeDataSize()
            {
                int count = ((Array)m_obj).Length;
                int size = count * IntPtr.Size;

                return size;
            }

            /// <summary>
            /// This is the static factory the runtime calls for a custom marshaler. It receives the
            /// MarshalCookie string.
            /// </summary>
            public static ICustomMarshaler GetInstance(string cookie)
            {
                return new EMTMarshaler(cookie);
            }
        }
        #endregion
    }
}
