/*
 * Declares the managed side of ffdshow's COM encoder interfaces and the structures passed to them,
 * so .NET code can query encoder statistics, quantiser matrices and settings and walk a parameter
 * list. Casting a COM object to one of these interfaces makes the runtime call QueryInterface with
 * the Guid given here. Each method then forwards to the native vtable slot. Methods marked
 * PreserveSig hand back the raw HRESULT as an int for the caller to check; the others let the
 * runtime turn a failing HRESULT into an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
    /// <summary>
    /// Structs default to sequential layout, so these three fields mirror a native struct that
    /// getEncoder fills; adding, removing or reordering them changes the layout the native side
    /// writes into.
    /// </summary>
    public struct TEncoder
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        private IntPtr name;
        private int id;
        IntPtr fourCCs;
    }

    /// <summary>
    /// With InterfaceIsIUnknown, calls bind by vtable position, so the two methods must stay in
    /// this order.
    /// </summary>
    [Guid("BCF50246-9043-4c48-AB55-602F0CD35DB3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public interface IffdshowParamsEnum
    {
        [PreserveSig()] 
        int resetEnum();
        /// <summary>
        /// The native side writes one parameter's description into the caller's struct by
        /// reference; the int result is the HRESULT.
        /// </summary>
        [PreserveSig()] 
        int nextEnum(ref TffdshowParamInfo paramInfo);    
    }

    /// <summary>
    /// Pack = 1 puts each field directly after the previous one with no padding, so the native
    /// struct must use the same one-byte packing or later fields are read from the wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TffdshowParamInfo {
      /// int
      public int id;
      /// LPCSTR
      [MarshalAs(UnmanagedType.LPWStr)]
      public string valname;
      /// LPCSTR
      [MarshalAs(UnmanagedType.LPWStr)]
      public string name;
      /// int
      public int type;
      /// int
      public int min;
      /// int
      public int max;
      /// int
      public int maxlen;
      /// int
      public int inPreset;
      /// void*
      public System.IntPtr ptr;
      /// int
      public int isNotify;
    }

    /// <summary>
    /// Declaration order defines the vtable slots, so inserting a method shifts every later slot
    /// and calls land on the wrong native function.
    /// </summary>
    [Guid("CED9A2C3-8534-4bcc-AAB2-10E010001C28"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Security.SuppressUnmanagedCodeSecurity()]
    public interface IffdshowEnc
    {
        [PreserveSig()] 
        int getEncStats(ref TencStats encStats);
        [PreserveSig()]
        int getFFproc(ref TffProcVideo proc);

        [PreserveSig()]
        int isLAVCadaptiveQuant();
        [PreserveSig()]
        int isQuantControlActive();
        [PreserveSig()]
        int getCustomQuantMatrixes(byte[] intra8, byte[] inter8, byte[] intra4Y, byte[] inter4Y, byte[] intra4C, byte[] inter4C);
        [PreserveSig()]
        int getEncoder(int codecId, ref TEncoder enc); 
        /// <summary>
        /// Without PreserveSig, a failing HRESULT throws and this int is the native out value
        /// rather than a status code.
        /// </summary>
        int getQuantType2(int quant); 
        [PreserveSig()] 
        int getCoSettingsPtr(ref TcoSettings coSettings);
        [PreserveSig()]
        int setCoSettingsPtr(TcoSettings coSettings);
        [PreserveSig()] 
        int loadEncodingSettings();
        [PreserveSig()]
        int saveEncodingSettings();
        [PreserveSig()] 
        int loadEncodingSettingsMem(IntPtr buf, int len);
        [PreserveSig()] 
        int saveEncodingSettingsMem(IntPtr buf, int len);
        [PreserveSig()] 
        int showGraph(IntPtr hwndParent);
        [PreserveSig()] 
        int getVideoCodecs(ref TvideoCodecs[] codecs);
        [PreserveSig()] 
        int getCoPtr(ref Tco co);
        [PreserveSig()] 
        int _release();
        [PreserveSig()]
        int muxHeader(IntPtr data, int len, int flush);
        /// <summary>
        /// These two also lack PreserveSig, so failures raise exceptions and getHgraph's IntPtr is
        /// the native out value.
        /// </summary>
        void setHgraph(IntPtr hwnd);   
        IntPtr getHgraph();   
    }

}
