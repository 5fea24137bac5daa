/*
 * Declares the managed side of a COM acquisition library, so .NET code can drive it through
 * runtime-generated call stubs instead of managed method bodies. A device manager is given a
 * configuration XML path and a window handle, and hands out the current device. The device is
 * started, stopped, activated and told to transfer or record. It narrows its components by tag
 * filters and hands them out by index or id. Components such as digital, matrix and motion inputs
 * copy quants into VARIANT buffers and expose a sender that reports counts, frequencies and start
 * times and raises parameterless events.
 */
namespace Easy2AcquireCom {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid is the interface's COM IID, and ComImport means the runtime forwards every call to
    /// the COM object. For a vtable-bound interface, member order must match the native layout, so
    /// reordering or inserting members here would send calls to the wrong native slot.
    /// </summary>
    [Guid("F7BA326A-037A-4385-B0E1-286BF47A5C63")]
    [TypeLibType((short)4288)]
    [ComImport]
    public interface IDeviceManager {
        /// <summary>
        /// InternalCall with MethodCodeType.Runtime means the runtime supplies the body as a COM
        /// call stub. DispId gives the member's number for late-bound IDispatch calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        void Initialize([In, MarshalAs(UnmanagedType.BStr)] string ConfigXmlPath);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int Setup([ComAliasName("stdole.OLE_HANDLE")] int hWnd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Device GetCurrentDevice();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLastErrorText();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ClearLastErrorText();

    }


    /// <summary>
    /// Device interface covering lifecycle calls, transfer and recording, tag lookup, and the
    /// component filter with its enumeration.
    /// </summary>
    [Guid("B543E132-DD44-40CB-AD47-A7C8E334932F")]
    [ComImport]
    [TypeLibType((short)4288)]
    public interface IDevice {
       [DispId(1)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void Start();

       [DispId(2)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void Stop();

       [DispId(3)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void Activate();

       [DispId(4)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void Deactivate();

       /// <summary>
       /// The Transfer enum at the end of this namespace names the values 1 and 2. This signature
       /// returns a plain int, so callers must compare or cast the result themselves.
       /// </summary>
       [DispId(5)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       int Transfer();

       /// <summary>
       /// The SAFEARRAY comes back as System.Array, and nothing in the signature fixes its element
       /// type, so callers must cast the elements.
       /// </summary>
       [DispId(6)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       Array GetTagsByPrefix([In, MarshalAs(UnmanagedType.BStr)] string Prefix);

       [DispId(7)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       [return: MarshalAs(UnmanagedType.BStr)]
       string GetTagName([In, MarshalAs(UnmanagedType.BStr)] string Tag);

       /// <summary>
       /// Set and Add take the tags as one BSTR. Judging by the names, Set replaces the filter and
       /// Add extends it, while ClearComponentFilter below removes it.
       /// </summary>
       [DispId(8)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void SetComponentFilterTags([In, MarshalAs(UnmanagedType.BStr)] string Tags);

       [DispId(9)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void AddComponentFilterTags([In, MarshalAs(UnmanagedType.BStr)] string Tags);

       /// <summary>
       /// The count and GetComponent's Index are plain ints, and no range check happens on the
       /// managed side.
       /// </summary>
       [DispId(10)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       int GetComponentCount();

       [DispId(11)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       [return: MarshalAs(UnmanagedType.Interface)]
       IComponent GetComponent([In] int Index);

       [DispId(12)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       [return: MarshalAs(UnmanagedType.Interface)]
       IComponent GetComponentById([In, MarshalAs(UnmanagedType.BStr)] string Id);

       [DispId(13)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void ClearComponentFilter();

       [DispId(14)]
       [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
       void Record();

    }

    /// <summary>
    /// It repeats the IComponent members first because COM interop lays out a derived ComImport
    /// interface's vtable only from its own declared members. These repeats carry no new modifier,
    /// unlike those in IMatrixInput and IMotionInput.
    /// </summary>
    [Guid("1B9D7153-FCD7-4CC5-B5F3-BE64E00EE4BC")]
    [TypeLibType((short)4288)]
    [ComImport]
    public interface IDigitalInput : IComponent {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();

        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Array GetTags();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Easy2AcquireCom.Sender GetSender();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Enable();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Disable();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int Enabled();

        /// <summary>
        /// UnmanagedType.Struct marshals the object as a VARIANT, and ref lets the COM side write
        /// the filled buffer back into the caller's variable.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);

        /// <summary>
        /// Writes into the VARIANT a buffer suited to this component, meant to be passed to
        /// GetQuants afterwards.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);

    }

    /// <summary>
    /// Matrix-shaped input that adds sizes and resolutions. Its inherited members are redeclared
    /// with new, in IComponent's order, ahead of its own.
    /// </summary>
    [Guid("3D666422-2015-46A2-8689-369DFF52610C")]
    [TypeLibType((short)4288)]
    [ComImport()]
    public interface IMatrixInput : IComponent {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetId();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetType();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new Array GetTags();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new Easy2AcquireCom.Sender GetSender();
        /// <summary>
        /// GetSizeX and GetSizeY return ints, while the three resolution getters below return
        /// doubles.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetSizeX();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetSizeY();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetRes();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetResX();
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetResY();
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Enable();
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Disable();
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int Enabled();
        /// <summary>
        /// Unlike the digital and motion inputs, this GetQuants takes no count or destination
        /// index, only a source index and the buffer.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void GetQuants(int SrcIndex, [MarshalAs(UnmanagedType.Struct)] ref object Buffer);
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);

    }

    /// <summary>
    /// Sender interface holding quant counts, the desired and actual frequency, and hardware and
    /// software start times, all as plain values.
    /// </summary>
    [Guid("CF872EF7-4014-450E-A796-74A7C103CDE7")]
    [TypeLibType((short)4288)]
    [ComImport]
    public interface ISender {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetMaxQuantCount();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int GetQuantCount();
        /// <summary>
        /// The desired frequency is only a request. GetFrequency is a separate getter, so callers
        /// should read the rate actually in use from it.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetDesiredFrequency([In] double DesiredFrequency);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetDesiredFrequency();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetFrequency();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetStartTimeHW();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        double GetStartTimeSW();
    }

    /// <summary>
    /// A ComImport class with a Guid is a coclass, and its Guid serves as the CLSID, so new
    /// MatrixInputClass() makes the runtime create the COM object. Its DispIds must stay in step
    /// with IMatrixInput's.
    /// </summary>
    [Guid("8610861C-6477-44C2-A26F-664CCCE94E1B")]
    [ClassInterface((short)0)]
    [TypeLibType((short)2)]
    [ComImport]
    public class MatrixInputClass : IMatrixInput, MatrixInput {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetId();
        /// <summary>
        /// This string-returning GetType hides object.GetType. A call through a variable typed as
        /// this class returns the COM type text, not a System.Type.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetType();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Array GetTags();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.Sender GetSender();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int GetSizeX();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int GetSizeY();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern double GetRes();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern double GetResX();
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern double GetResY();
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Enable();
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Disable();
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int Enabled();
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void GetQuants(int SrcIndex, [MarshalAs(UnmanagedType.Struct)] ref object Buffer);
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
    }

    /// <summary>
    /// ComSourceInterfaces names _ISenderEvents as the outgoing event interface. The embedded
    /// string ends in a double null, as that attribute's string form requires.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None),ComSourceInterfaces("Easy2AcquireCom._ISenderEvents\0\0"),Guid("5D0BAB91-DD77-4360-A709-D71FCEE8E3D9")]
    [TypeLibType((short)2)]
    [ComImport()]
    public class SenderClass : ISender, Sender, _ISenderEvents_Event 
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern int GetMaxQuantCount();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern int GetQuantCount();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetDesiredFrequency([In] double DesiredFrequency);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern double GetDesiredFrequency();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        public virtual extern double GetFrequency();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        public virtual extern double GetStartTimeHW();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        public virtual extern double GetStartTimeSW();
        // Events (_ISenderEvents_Event)
        public virtual extern event _ISenderEvents_OnStartEventHandler OnStart;
        public virtual extern event _ISenderEvents_OnTransferEventHandler OnTransfer;
        public virtual extern event _ISenderEvents_OnActivateEventHandler OnActivate;
        public virtual extern event _ISenderEvents_OnDeactivateEventHandler OnDeactivate;
        public virtual extern event _ISenderEvents_OnDisconnectEventHandler OnDisconnect;
        /// <summary>
        /// None of the six events carries arguments, so a handler must query the Sender, for
        /// example GetQuantCount, to find out what changed.
        /// </summary>
        public virtual extern event _ISenderEvents_OnStopEventHandler OnStop;
    }

    /// <summary>
    /// Event sink interface whose callbacks are matched to the events the COM object fires through
    /// these DispIds.
    /// </summary>
    [Guid("D6D02AB2-96CE-4F2A-9A4C-614E8101A840")]
    [TypeLibType((short)4096)]
    [ComImport]
    [InterfaceType((short)2)]
    public interface _ISenderEvents {
        /// <summary>
        /// PreserveSig stops HRESULT-to-exception translation on these callbacks, and each returns
        /// void.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1)]
        void OnStart();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void OnTransfer();
        [DispId(3)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        void OnActivate();
        [PreserveSig]
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        void OnDeactivate();
        [PreserveSig]
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        void OnDisconnect();
        [PreserveSig]
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime)]
        void OnStop();
    }

    /// <summary>
    /// Coclass for the motion input, created through CoCreateInstance with this Guid as CLSID. Its
    /// members mirror IMotionInput and must keep the same DispIds.
    /// </summary>
    [Guid("8C848785-263E-492E-BC36-86D936134C40")]
    [ClassInterface((short)0)]
    [TypeLibType((short)2)]
    [ComImport]
    public class MotionInputClass : IMotionInput, MotionInput {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetId();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetType();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern Array GetTags();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.Sender GetSender();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Enable();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        public virtual extern void Disable();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        public virtual extern int Enabled();
        /// <summary>
        /// Same four-argument GetQuants shape as the digital input, with the buffer passed as a ref
        /// VARIANT.
        /// </summary>
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(9)]
        public virtual extern void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
    }

    /// <summary>
    /// Motion input interface with the same member list and DispIds as IDigitalInput, but with the
    /// inherited IComponent members marked new.
    /// </summary>
    [Guid("771CB108-3E82-4247-9F78-B93744D9E8B7")]
    [TypeLibType((short)4288)]
    [ComImport()]
    public interface IMotionInput : IComponent {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetId();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string GetType();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        new Array GetTags();
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        new Easy2AcquireCom.Sender GetSender();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Enable();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        void Disable();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        int Enabled();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(8)]
        void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
    }

    /// <summary>
    /// Delegates for the sender events, each without parameters to match the callbacks in
    /// _ISenderEvents. ComVisible(false) keeps them out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnActivateEventHandler();
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnDeactivateEventHandler();
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnDisconnectEventHandler();
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnStartEventHandler();
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnStopEventHandler();
    [ComVisible(false)]
    public delegate void _ISenderEvents_OnTransferEventHandler();
    /// <summary>
    /// Named values for transfer states, 1 and 2. Nothing in these declarations returns this type
    /// directly.
    /// </summary>
    public enum Transfer {
        TransferDataReady = 1,
        TransferMoreExpected = 2,
    }
    /// <summary>
    /// Carries the same names and numbers as Transfer, so casting a value from one enum to the
    /// other through int keeps its name.
    /// </summary>
    public enum __MIDL___MIDL_itf_AcquireCom_0000_0008_0001 {
        TransferDataReady = 1,
        TransferMoreExpected = 2,
    }
}
