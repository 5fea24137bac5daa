/*
 * Declares managed bindings to a COM data-acquisition library, plus a helper that turns sender
 * callbacks into delegate calls. The return types link the types together:
 * DeviceManagerClass.GetCurrentDevice yields a Device, DeviceClass.GetComponent and
 * GetComponentById yield IComponent, and each input's GetSender yields a Sender. The ComImport
 * classes have extern methods with no managed body, so the runtime forwards each call to the COM
 * class named by the Guid, and DispId gives the dispatch number used for late-bound calls.
 * _ISenderEvents_SinkHelper implements _ISenderEvents and passes each callback to its matching
 * delegate field when one is set. On these classes, GetType() returns a COM string, not a
 * System.Type.
 */
namespace Easy2AcquireCom
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// _ISenderEvents_SinkHelper
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ISenderEvents_SinkHelper : _ISenderEvents
    {
        
        /// <summary>
        /// m_dwCookie
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// m_OnStartDelegate
        /// </summary>
        public _ISenderEvents_OnStartEventHandler m_OnStartDelegate;
        
        /// <summary>
        /// m_OnTransferDelegate
        /// </summary>
        public _ISenderEvents_OnTransferEventHandler m_OnTransferDelegate;
        
        /// <summary>
        /// m_OnActivateDelegate
        /// </summary>
        public _ISenderEvents_OnActivateEventHandler m_OnActivateDelegate;
        
        /// <summary>
        /// m_OnDeactivateDelegate
        /// </summary>
        public _ISenderEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
        
        /// <summary>
        /// m_OnDisconnectDelegate
        /// </summary>
        public _ISenderEvents_OnDisconnectEventHandler m_OnDisconnectDelegate;
        
        /// <summary>
        /// m_OnStopDelegate
        /// </summary>
        public _ISenderEvents_OnStopEventHandler m_OnStopDelegate;
        
        /// <summary>
        /// OnStart
        /// </summary>
        public void OnStart()
        {
            // Invoking a delegate field that is still null would throw NullReferenceException, so
            // this check turns an OnStart callback with no handler into a no-op. The field is
            // public, so a handler is attached by assigning a delegate to m_OnStartDelegate, or
            // combining one with +=, before the callback arrives. Assigning null later detaches
            // every handler at once.
            if ((this.m_OnStartDelegate != null))
            {
                // Runs the handler synchronously on whatever thread called OnStart. If several
                // handlers were combined, each runs in the order it was added. An exception from
                // one handler stops the ones after it and propagates back out of OnStart to its
                // caller.
                this.m_OnStartDelegate();
            }
        }
        
        /// <summary>
        /// OnTransfer
        /// </summary>
        public void OnTransfer()
        {
            // Same guard as OnStart, but it reads m_OnTransferDelegate. The fields are
            // independent, so a start handler does not make a transfer handler run, and the
            // reverse holds too. Each of the six callbacks has to be wired separately.
            if ((this.m_OnTransferDelegate != null))
            {
                // The delegate takes no arguments, so nothing about the transfer reaches the
                // handler through this call. Any values the handler needs come from other calls,
                // such as GetQuants or Transfer on the imported objects, not from this invocation.
                this.m_OnTransferDelegate();
            }
        }
        
        /// <summary>
        /// OnActivate
        /// </summary>
        public void OnActivate()
        {
            // With no activation handler assigned, OnActivate returns at once and has no other
            // effect. The helper holds no flag or counter to update here.
            if ((this.m_OnActivateDelegate != null))
            {
                // Runs the activation handler. The helper keeps no record that activation
                // happened, so OnActivate and OnDeactivate may arrive in any order, or repeat, and
                // the helper neither rejects nor reorders them. Each call is simply passed
                // through.
                this.m_OnActivateDelegate();
            }
        }
        
        /// <summary>
        /// OnDeactivate
        /// </summary>
        public void OnDeactivate()
        {
            // Guards the deactivation callback the same way. A missing handler makes OnDeactivate
            // a silent no-op rather than an error.
            if ((this.m_OnDeactivateDelegate != null))
            {
                // Runs the deactivation handler with no arguments. Whatever it returns is
                // discarded, because OnDeactivate is void, and an exception from it propagates to
                // the caller of OnDeactivate.
                this.m_OnDeactivateDelegate();
            }
        }
        
        /// <summary>
        /// OnDisconnect
        /// </summary>
        public void OnDisconnect()
        {
            // Disconnect has its own field, separate from stop and deactivate. A handler that
            // should react to all three has to be assigned to each of the three fields, because
            // this method never calls the others.
            if ((this.m_OnDisconnectDelegate != null))
            {
                // The field is read at the moment of invocation. If a handler reassigns
                // m_OnDisconnectDelegate while it runs, only later OnDisconnect calls see the
                // change, since delegates are immutable and this call already holds its invocation
                // list.
                this.m_OnDisconnectDelegate();
            }
        }
        
        /// <summary>
        /// OnStop
        /// </summary>
        public void OnStop()
        {
            // The only condition here is the null check. The helper does not require an earlier
            // OnStart, so a stop callback reaches its handler even if no start was ever seen.
            if ((this.m_OnStopDelegate != null))
            {
                // Runs the stop handler synchronously, in the same way as the other five
                // callbacks. The handler's exceptions are not caught here.
                this.m_OnStopDelegate();
            }
        }
        
        /// <summary>
        /// Being internal, this constructor can only be called from code in the same assembly.
        /// Outside code can use an existing instance through its public fields and its
        /// _ISenderEvents methods but cannot create one.
        /// </summary>
        internal _ISenderEvents_SinkHelper()
        {
            // The cookie starts at 0 and is public, so code holding the helper can store a value
            // in it. Nothing inside this class reads or changes it after this point.
            this.m_dwCookie = 0;
            // Null is already the default for reference fields, so these assignments change
            // nothing in practice. They do spell out that every event starts with no handler, so
            // its On method does nothing until a delegate is assigned.
            this.m_OnStartDelegate = null;
            this.m_OnTransferDelegate = null;
            this.m_OnActivateDelegate = null;
            this.m_OnDeactivateDelegate = null;
            this.m_OnDisconnectDelegate = null;
            // After construction all six delegate fields are null, one for each of the six On
            // methods. The helper is inert until a caller assigns handlers.
            this.m_OnStopDelegate = null;
        }
    }
    
    /// <summary>
    /// AnalogInputClass
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("172DD723-4DA6-47C0-9643-2C74B05A7832")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class AnalogInputClass : Easy2AcquireCom.IAnalogInput, Easy2AcquireCom.AnalogInput
    {
        
        /// <summary>
        /// GetId
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetId();
        
        /// <summary>
        /// GetType
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetType();
        
        /// <summary>
        /// GetTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern System.Array GetTags();
        
        /// <summary>
        /// GetSender
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.Sender GetSender();
        
        /// <summary>
        /// Enable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void Enable();
        
        /// <summary>
        /// Disable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Disable();
        
        /// <summary>
        /// Enabled
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern int Enabled();
        
        /// <summary>
        /// GetQuants
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);
        
        /// <summary>
        /// CreateCompatibleBuffer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
        
        /// <summary>
        /// GetUnits
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetUnits();
    }
    
    /// <summary>
    /// DeviceClass
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("68C27C76-5347-41D3-805C-2850E7072E92")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class DeviceClass : Easy2AcquireCom.IDevice, Easy2AcquireCom.Device
    {
        
        /// <summary>
        /// Start
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Start();
        
        /// <summary>
        /// Stop
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Stop();
        
        /// <summary>
        /// Activate
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Activate();
        
        /// <summary>
        /// Deactivate
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern void Deactivate();
        
        /// <summary>
        /// Transfer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern int Transfer();
        
        /// <summary>
        /// GetTagsByPrefix
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern System.Array GetTagsByPrefix([In()] [MarshalAs(UnmanagedType.BStr)] string Prefix);
        
        /// <summary>
        /// GetTagName
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetTagName([In()] [MarshalAs(UnmanagedType.BStr)] string Tag);
        
        /// <summary>
        /// SetComponentFilterTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void SetComponentFilterTags([In()] [MarshalAs(UnmanagedType.BStr)] string Tags);
        
        /// <summary>
        /// AddComponentFilterTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void AddComponentFilterTags([In()] [MarshalAs(UnmanagedType.BStr)] string Tags);
        
        /// <summary>
        /// GetComponentCount
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern int GetComponentCount();
        
        /// <summary>
        /// GetComponent
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.IComponent GetComponent([In()] int Index);
        
        /// <summary>
        /// GetComponentById
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.IComponent GetComponentById([In()] [MarshalAs(UnmanagedType.BStr)] string Id);
        
        /// <summary>
        /// ClearComponentFilter
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void ClearComponentFilter();
        
        /// <summary>
        /// Record
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void Record();
    }
    
    /// <summary>
    /// DeviceManagerClass
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B0CCD737-A34C-4BE1-A785-444C47BA6714")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class DeviceManagerClass : Easy2AcquireCom.IDeviceManager, Easy2AcquireCom.DeviceManager
    {
        
        /// <summary>
        /// Initialize
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Initialize([In()] [MarshalAs(UnmanagedType.BStr)] string ConfigXmlPath);
        
        /// <summary>
        /// Setup
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern int Setup([ComAliasName("stdole.OLE_HANDLE")] int hWnd);
        
        /// <summary>
        /// GetCurrentDevice
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.Device GetCurrentDevice();
        
        /// <summary>
        /// GetLastErrorText
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetLastErrorText();
        
        /// <summary>
        /// ClearLastErrorText
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void ClearLastErrorText();
    }
    
    /// <summary>
    /// DigitalInputClass
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("BE2B3D30-4E6F-43DD-B215-39508ADA5BC6")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class DigitalInputClass : Easy2AcquireCom.IDigitalInput, Easy2AcquireCom.DigitalInput
    {
        
        /// <summary>
        /// GetId
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetId();
        
        /// <summary>
        /// GetType
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetType();
        
        /// <summary>
        /// GetTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern System.Array GetTags();
        
        /// <summary>
        /// GetSender
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern Easy2AcquireCom.Sender GetSender();
        
        /// <summary>
        /// Enable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void Enable();
        
        /// <summary>
        /// Disable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Disable();
        
        /// <summary>
        /// Enabled
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern int Enabled();
        
        /// <summary>
        /// GetQuants
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);
        
        /// <summary>
        /// CreateCompatibleBuffer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
    }
    
    /// <summary>
    /// IAnalogInput
    /// </summary>
    [Guid("89446FE8-4DE0-4372-8ECA-26D78D0CE1D2")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IAnalogInput : Easy2AcquireCom.IComponent
    {
        
        /// <summary>
        /// GetId
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        
        /// <summary>
        /// GetType
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();
        
        /// <summary>
        /// GetTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        System.Array GetTags();
        
        /// <summary>
        /// GetSender
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Easy2AcquireCom.Sender GetSender();
        
        /// <summary>
        /// Enable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(5)]
        void Enable();
        
        /// <summary>
        /// Disable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(6)]
        void Disable();
        
        /// <summary>
        /// Enabled
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(7)]
        int Enabled();
        
        /// <summary>
        /// GetQuants
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(8)]
        void GetQuants(int SrcIndex, int Count, [MarshalAs(UnmanagedType.Struct)] ref object Buffer, int DstIndex);
        
        /// <summary>
        /// CreateCompatibleBuffer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(9)]
        void CreateCompatibleBuffer([MarshalAs(UnmanagedType.Struct)] ref object Buffer);
        
        /// <summary>
        /// GetUnits
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetUnits();
    }
    
    /// <summary>
    /// IComponent
    /// </summary>
    [Guid("F1147088-ACDD-40D4-86CF-AD1DDA0B6DFB")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [ComImport()]
    public interface IComponent
    {
        
        /// <summary>
        /// GetId
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetId();
        
        /// <summary>
        /// GetType
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetType();
        
        /// <summary>
        /// GetTags
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [DispId(3)]
        System.Array GetTags();
    }
}
