/*
 * Declares the managed view of a COM automation server that monitors a CAN bus: value structs
 * copied field by field across the boundary, enums for mode arguments, the dual interface and its
 * creatable class, and the outgoing event interface. Calls on ApplicationClass reach the server by
 * DispId or vtable slot. When a handler is added to OnMessageReceived through _IAppEvents_Event,
 * the runtime hands it to an _IAppEvents_EventProvider built on the server object. The provider
 * advises one _IAppEvents_SinkHelper per handler on the server's connection point, and the server
 * calls that helper, which forwards to the handler. The provider holds the connection point only
 * while at least one helper is registered.
 */
namespace CAN_MonitorApp {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Sequential with Pack=4 puts the ID at offset 0, the three single bytes at 4, 5 and 6, the 8
    /// data bytes inline at 7 to 14 and the channel at 15, for 16 bytes in all. This same layout
    /// goes to the event sink and to SendCANMSg, AddMsgToTxBlock and GetMsgFromTxBlock, so
    /// reordering or resizing a field changes what the server reads.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=4)]
    public struct CAN_MSGS {
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        public uint m_unMsgID;
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        public byte m_bEXTENDED;
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        public byte m_bRTR;
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        public byte m_ucDataLen;
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=8)]
        public byte[] m_ucData;
        
        // Member(s) on CAN_MonitorApp.CAN_MSGS
        public byte m_ucChannel;
    }
    
    /// <summary>
    /// Passed as the first argument of EnableFilterSch; the numbers 0 and 1 are what cross to the
    /// server, so they must stay as written.
    /// </summary>
    public enum EFILTERMODULE {
        
        Log = 0,
        
        Display = 1,
    }
    
    /// <summary>
    /// The object the server calls for each event. ClassInterfaceType.None means COM sees only
    /// _IAppEvents on it, and FHidden marks the type as not shown to type-library browsers. The
    /// provider creates and advises one helper per subscribed handler.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IAppEvents_SinkHelper : _IAppEvents
    {
        /// <summary>
        /// Handler this helper forwards to; the provider sets it just after Advise, so it can still
        /// be null when the first call arrives.
        /// </summary>
        public _IAppEvents_OnMessageReceivedEventHandler m_OnMessageReceivedDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this helper; the provider passes it back
        /// to Unadvise to disconnect exactly this helper.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The server calls this with DispId 1. A null delegate makes the call a no-op, which
        /// covers events that arrive between Advise and the assignment of the delegate in
        /// add_OnMessageReceived.
        /// </summary>
        public void OnMessageReceived(CAN_MSGS sMsg)
        {
            if (m_OnMessageReceivedDelegate != null)
                m_OnMessageReceivedDelegate(sMsg);
        }

        /// <summary>
        /// Internal, so only code in this assembly creates helpers; it starts with no cookie and no
        /// handler, and add_OnMessageReceived fills in both.
        /// </summary>
        internal _IAppEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnMessageReceivedDelegate = null;
        }
    }
    
    internal sealed partial class _IAppEvents_EventProvider : _IAppEvents_Event, IDisposable
    {
        /// <summary>
        /// The server object, cast in the constructor; only Init uses it, to look up the event
        /// connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer 
            m_ConnectionPointContainer;
        /// <summary>
        /// Helpers currently advised, one per added handler, in the order they were added. It is
        /// null before the first add and again after the last removal or the finalizer.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for _IAppEvents; null here serves as the not-initialised test in
        /// add_OnMessageReceived and in the finalizer.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint 
            m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point by the GUID of _IAppEvents and starts an empty helper
        /// list. It runs under the lock on the first add, and again after the last handler is
        /// removed, since that nulls both fields. A failed FindConnectionPoint surfaces as a
        /// COMException before the list is created.
        /// </summary>
        private void Init()
        {
            Guid iid = typeof(_IAppEvents).GUID;
            
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call advises a fresh helper, so adding the same delegate twice gives two helpers,
        /// two cookies and two calls per event. Locking on this orders the call against remove and
        /// the finalizer, which change the same two fields.
        /// </summary>
        public void add_OnMessageReceived(_IAppEvents_OnMessageReceivedEventHandler 
            value)
        {
            lock(this)
            {
                if (m_ConnectionPoint == null)
                    Init();

                _IAppEvents_SinkHelper helper = new _IAppEvents_SinkHelper();
                int cookie;
                // Advise runs before the delegate is stored, and the helper's null check drops any
                // event delivered in that gap. If Advise throws, the helper never reaches the
                // list.
                m_ConnectionPoint.Advise(helper, out cookie);
                helper.m_dwCookie = cookie;
                helper.m_OnMessageReceivedDelegate = value;
                m_aEventSinkHelpers.Add(helper);
            }
        }

        /// <summary>
        /// Finds the first helper whose delegate equals value by delegate equality, unadvises it
        /// and stops, so one call undoes one add. A value that was never added, or a call made
        /// before any add, changes nothing.
        /// </summary>
        public void remove_OnMessageReceived(
            _IAppEvents_OnMessageReceivedEventHandler value)
        {
            lock(this)
            {
                if (m_aEventSinkHelpers == null)
                    return;

                int cnt = m_aEventSinkHelpers.Count;
                for (int index = 0; index < cnt; index++)
                {
                    _IAppEvents_SinkHelper helper = 
                        (_IAppEvents_SinkHelper)m_aEventSinkHelpers[index];
                    if ((helper.m_OnMessageReceivedDelegate != null) 
                            && helper.m_OnMessageReceivedDelegate.Equals(value))
                    {
                        // The helper leaves the list before Unadvise, and the loop breaks right
                        // after, so the shortened list is never indexed with the stale cnt.
                        m_aEventSinkHelpers.RemoveAt(index);
                        m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        // cnt is the count before removal, so cnt == 1 means the last helper is
                        // gone. The connection point is then released and both fields nulled,
                        // which restores the state before the first add; a later add runs Init
                        // again.
                        if (cnt == 1)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(
                                m_ConnectionPoint);
                            m_ConnectionPoint = null;
                            m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// container is the server object the runtime passes in. The cast throws
        /// InvalidCastException here if that object lacks IConnectionPointContainer. Nothing is
        /// advised until the first handler is added.
        /// </summary>
        public _IAppEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (
                System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)
                    container;
        }

        /// <summary>
        /// Invoking Object.Finalize through reflection dispatches virtually to this class's
        /// finalizer, so Dispose runs the same unadvise-and-release code. GC.SuppressFinalize then
        /// stops the collector from running it again. A second Dispose finds m_ConnectionPoint null
        /// and returns at once.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(this, null);
            GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// The creatable COM class. ComImport with extern InternalCall members means the runtime
    /// supplies each body by calling the matching member on the server object. ComSourceInterfaces
    /// names _IAppEvents as the event source, in a list ended by two null characters. The
    /// OnMessageReceived event is routed through _IAppEvents_Event to the event provider.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("92D435C1-A552-4435-AD1E-468B4C17BDC7")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("CAN_MonitorApp._IAppEvents\0\0")]
    public class ApplicationClass : IApplication, Application, _IAppEvents_Event {
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Connect(int bConnect);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void LoadAllDll();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UnLoadAllDll();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StartTxMsgBlock();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StopTxMsgBlock();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetHW();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ResetSW();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StartLogging();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DisplayWindow([ComAliasName("CAN_MonitorApp.eWindow")] eWindow eWhichWindow);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(27)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetMsgInfo(
            [MarshalAs(UnmanagedType.BStr)] string MsgName, 
            [ComAliasName("CAN_MonitorApp.sMESSAGESTRUCT")] ref sMESSAGESTRUCT sMsgStruct);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SendKeyValue(byte keyval);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void LoadConfiguration(
            [MarshalAs(UnmanagedType.BStr)] string FileName);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ImportDatabase(
            [MarshalAs(UnmanagedType.BStr)] string DBFilePath);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void EnableDisableHandlers(
            int bEnable, 
            [ComAliasName("CAN_MonitorApp.eHandlerType")] eHandlerType eType);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetErrorCounter(ref byte Tx, ref byte Rx, int nChannel);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SendCANMSg([ComAliasName("CAN_MonitorApp.CAN_MSGS")] ref CAN_MSGS sMsg);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(26)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetNetworkStatistics(
            int nChannel, 
            [ComAliasName("CAN_MonitorApp.sBUSSTATISTICS_USR")] ref sBUSSTATISTICS_USR sStat);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StopLogging();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void WriteToLogFile(
            ushort BlockIndex, 
            [MarshalAs(UnmanagedType.BStr)] string pcStr);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(28)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SaveConfiguration();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(29)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddLoggingBlock(ref tagLoggingBlockUsr psLoggingBlock);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(30)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SaveConfigurationAs(
            [MarshalAs(UnmanagedType.BStr)] string ConfigPath);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(31)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddTxBlock(ref tagTxBlock_Usr psTxBlock);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(32)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetTxBlockCount(ref ushort Result);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(33)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetTxBlock(
            ushort BlockIndex, 
            ref tagTxBlock_Usr psTxBlock);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(34)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteTxBlock(ushort BlockIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(35)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ClearTxBlockList();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddMsgToTxBlock(ushort BlockIndex, [ComAliasName("CAN_MonitorApp.CAN_MSGS")] ref CAN_MSGS psMsg);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(37)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetMsgCount(ushort BlockIndex, ref ushort Result);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(38)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetMsgFromTxBlock(
            ushort BlockIndex, 
            ushort MsgIndex, 
            [ComAliasName("CAN_MonitorApp.CAN_MSGS")] ref CAN_MSGS psMsg);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(39)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteMsgFromTxBlock(ushort BlockIndex, ushort FrameIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(40)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ClearMsgList(
            [In] ushort BlockIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(41)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddFilterScheme(
            [In] [MarshalAs(UnmanagedType.BStr)] string pcFilterName, 
            [In] bool FilterType);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(42)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetFilterScheme(
            [In] ushort FilterSchINdex, 
            [In] [MarshalAs(UnmanagedType.BStr)] string pcFilterName, 
            [In] ref bool FilterType);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(43)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetFilterSchCount(out ushort pTotal);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(44)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateFilterSch(
            [In] ushort FilterSchINdex, 
            [In] [ComAliasName("CAN_MonitorApp.SFILTER_USR")] ref SFILTER_USR psFilter);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(45)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetFilterCountInSch(
            [In] ushort FilterSchINdex, 
            out ushort pTotal);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(46)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetFilterInFilterSch(
            [In] ushort FilterSchINdex, 
            [In] ushort FilterIndex, 
            [ComAliasName("CAN_MonitorApp.SFILTER_USR")] out SFILTER_USR psFilter);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(47)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteFilterInSch(
            [In] ushort FilterSchINdex, 
            [In] ushort FilterIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(48)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void EnableFilterSch(
            [In] [ComAliasName("CAN_MonitorApp.EFILTERMODULE")] EFILTERMODULE eModule, 
            [In] int Enable);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(49)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddSimulatedSystem(
            [In] [MarshalAs(UnmanagedType.BStr)] string pcSimPath);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(50)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetSimulatedSystemCount(out ushort pSimTotal);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(51)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetSimulatedSystemName(
            [In] ushort SimSysIndex, 
            [MarshalAs(UnmanagedType.BStr)] out string pcSimPath);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(52)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteSimulatedSystem([In] ushort SimSysIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(53)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void RemoveLoggingBlock([In] ushort BlockIndex);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(54)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetLoggingBlockCount(out ushort BlockCount);
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(55)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ClearLoggingBlockList();
        
        // Member(s) on CAN_MonitorApp.Application
        [DispId(56)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetLoggingBlock(
            [In] ushort BlockIndex, 
            out tagLoggingBlockUsr psLoggingBlock);
        
        // Member(s) on CAN_MonitorApp.Application
        // Implemented event CAN_MonitorApp.Application.OnMessageReceived
        #region Implementation of Application

        public virtual extern event _IAppEvents_OnMessageReceivedEventHandler OnMessageReceived;

        #endregion
    }
    
    /// <summary>
    /// The vtable follows the order of declaration, which is ascending DispId; the COM server lays
    /// out its methods in the same order.
    /// </summary>
    [ComImport()]
    [Guid("A7E564D1-30CB-44E6-A5BE-0A0C94599073")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IApplication {
        /// <summary>
        /// int parameters such as bConnect and bEnable cross as 4-byte integers, with no
        /// translation to or from bool.
        /// </summary>
        [DispId(1)] void Connect(int bConnect);
        [DispId(6)] void LoadAllDll();
        [DispId(7)] void UnLoadAllDll();
        [DispId(8)] void StartTxMsgBlock();
        [DispId(9)] void StopTxMsgBlock();
        [DispId(10)] void ResetHW();
        [DispId(11)] void ResetSW();
        [DispId(12)] void StartLogging();
        [DispId(13)] void StopLogging();
        [DispId(14)] void WriteToLogFile(ushort BlockIndex, [MarshalAs(UnmanagedType.BStr)] string pcStr);
        /// <summary>
        /// The eWindow argument crosses as its underlying 4-byte integer, 0 to 3.
        /// </summary>
        [DispId(15)] void DisplayWindow(eWindow eWhichWindow);
        [DispId(20)] void SendKeyValue(byte keyval);
        [DispId(21)] void LoadConfiguration([MarshalAs(UnmanagedType.BStr)] string FileName);
        [DispId(22)] void ImportDatabase([MarshalAs(UnmanagedType.BStr)] string DBFilePath);
        [DispId(23)] void EnableDisableHandlers(int bEnable, eHandlerType eType);
        /// <summary>
        /// Tx and Rx are passed by reference, so their current values go in and the server's values
        /// are copied back.
        /// </summary>
        [DispId(24)] void GetErrorCounter(ref byte Tx, ref byte Rx, int nChannel);
        /// <summary>
        /// The struct is passed by reference, so the server reads the 16-byte layout described on
        /// CAN_MSGS, and any change it makes is copied back into the caller's struct.
        /// </summary>
        [DispId(25)] void SendCANMSg(ref CAN_MSGS sMsg);
        /// <summary>
        /// The server fills sStat for nChannel, and its three counters are copied back through the
        /// ref.
        /// </summary>
        [DispId(26)] void GetNetworkStatistics(int nChannel, ref sBUSSTATISTICS_USR sStat);
        [DispId(27)] void GetMsgInfo([MarshalAs(UnmanagedType.BStr)] string MsgName, ref sMESSAGESTRUCT sMsgStruct);
        [DispId(28)] void SaveConfiguration();
        [DispId(29)] void AddLoggingBlock(ref tagLoggingBlockUsr psLoggingBlock);
        [DispId(30)] void SaveConfigurationAs([MarshalAs(UnmanagedType.BStr)] string ConfigPath);
        [DispId(31)] void AddTxBlock(ref tagTxBlock_Usr psTxBlock);
        /// <summary>
        /// Counts and indexes on these lists are ushort, so a count tops out at 65535 and indexes
        /// run from 0 to 65535.
        /// </summary>
        [DispId(32)] void GetTxBlockCount(ref ushort Result);
        [DispId(33)] void GetTxBlock(ushort BlockIndex, ref tagTxBlock_Usr psTxBlock);
        [DispId(34)] void DeleteTxBlock(ushort BlockIndex);
        [DispId(35)] void ClearTxBlockList();
        [DispId(36)] void AddMsgToTxBlock(ushort BlockIndex, ref CAN_MSGS psMsg);
        [DispId(37)] void GetMsgCount(ushort BlockIndex, ref ushort Result);
        [DispId(38)] void GetMsgFromTxBlock(ushort BlockIndex, ushort MsgIndex, ref CAN_MSGS psMsg);
        [DispId(39)] void DeleteMsgFromTxBlock(ushort BlockIndex, ushort FrameIndex);
        [DispId(40)] void ClearMsgList([In] ushort BlockIndex);
        /// <summary>
        /// FilterType crosses as VARIANT_BOOL, the COM default for bool in a method signature.
        /// </summary>
        [DispId(41)] void AddFilterScheme([In] [MarshalAs(UnmanagedType.BStr)] string pcFilterName, [In] bool FilterType);
        [DispId(42)] void GetFilterScheme([In] ushort FilterSchINdex, [In] [MarshalAs(UnmanagedType.BStr)] string pcFilterName, [In] ref bool FilterType);
        [DispId(43)] void GetFilterSchCount(out ushort pTotal);
        [DispId(44)] void UpdateFilterSch([In] ushort FilterSchINdex, [In] ref SFILTER_USR psFilter);
        [DispId(45)] void GetFilterCountInSch([In] ushort FilterSchINdex, out ushort pTotal);
        /// <summary>
        /// For an out struct, nothing is sent to the server; the marshaler copies back only what
        /// the server writes.
        /// </summary>
        [DispId(46)] void GetFilterInFilterSch([In] ushort FilterSchINdex, [In] ushort FilterIndex, out SFILTER_USR psFilter);
        [DispId(47)] void DeleteFilterInSch([In] ushort FilterSchINdex, [In] ushort FilterIndex);
        [DispId(48)] void EnableFilterSch([In] EFILTERMODULE eModule, [In] int Enable);
        [DispId(49)] void AddSimulatedSystem([In] [MarshalAs(UnmanagedType.BStr)] string pcSimPath);
        [DispId(50)] void GetSimulatedSystemCount(out ushort pSimTotal);
        /// <summary>
        /// The path comes back as a BSTR, which the marshaler turns into a managed string and
        /// frees.
        /// </summary>
        [DispId(51)] void GetSimulatedSystemName([In] ushort SimSysIndex, [MarshalAs(UnmanagedType.BStr)] out string pcSimPath);
        [DispId(52)] void DeleteSimulatedSystem([In] ushort SimSysIndex);
        [DispId(53)] void RemoveLoggingBlock([In] ushort BlockIndex);
        [DispId(54)] void GetLoggingBlockCount(out ushort BlockCount);
        [DispId(55)] void ClearLoggingBlockList();
        /// <summary>
        /// The returned block's file path is copied out of the fixed inline buffer declared on
        /// tagLoggingBlockUsr.
        /// </summary>
        [DispId(56)] void GetLoggingBlock([In] ushort BlockIndex, out tagLoggingBlockUsr psLoggingBlock);
    }
    
    /// <summary>
    /// Shares the GUID of IApplication and adds the event interface. Because of CoClass, new
    /// Application() in C# creates an ApplicationClass, and one reference gives both the methods
    /// and the OnMessageReceived event.
    /// </summary>
    [ComImport()]
    [Guid("A7E564D1-30CB-44E6-A5BE-0A0C94599073")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : IApplication, _IAppEvents_Event {
    }
    
    /// <summary>
    /// IDispatch-only, so the server calls OnMessageReceived through IDispatch::Invoke with DispId
    /// 1 rather than through a vtable slot. Init uses this interface's GUID to find the connection
    /// point.
    /// </summary>
    [ComImport()]
    [Guid("12324088-748E-4017-BA5A-3B7F61CE8FBF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _IAppEvents {
        /// <summary>
        /// The frame arrives by value, so a handler gets its own copy, and changes to it are not
        /// seen by the server.
        /// </summary>
        [DispId(1)] void OnMessageReceived(CAN_MSGS sMsg);
    }
    
    /// <summary>
    /// Handlers must match this signature. ComVisible(false) keeps the delegate out of COM, and
    /// only the sink helper is exposed to the server.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IAppEvents_OnMessageReceivedEventHandler(CAN_MSGS sMsg);
    
    /// <summary>
    /// ComEventInterface makes the runtime route adding or removing an OnMessageReceived handler
    /// through this interface to an _IAppEvents_EventProvider built for that server object.
    /// </summary>
    [ComEventInterface(typeof(_IAppEvents), typeof(_IAppEvents_EventProvider))]
    [ComVisible(false)]
    public interface _IAppEvents_Event {
        event _IAppEvents_OnMessageReceivedEventHandler OnMessageReceived;
    }
    
    internal sealed partial class _IAppEvents_EventProvider
    {
        /// <summary>
        /// Explicit implementation: += and -= on the event go straight to the locked
        /// add_OnMessageReceived and remove_OnMessageReceived methods.
        /// </summary>
        event _IAppEvents_OnMessageReceivedEventHandler _IAppEvents_Event.OnMessageReceived
        {
            add { add_OnMessageReceived(value); }
            remove { remove_OnMessageReceived(value); }
        }

        /// <summary>
        /// Every helper still advised is unadvised and the connection point is released, so the
        /// server calls no sink of this provider any more.
        /// </summary>
        ~_IAppEvents_EventProvider()
        {
            // Uses the same lock as add and remove, so the list cannot change while it is walked.
            // It returns early when nothing was ever added or the last handler was already
            // removed.
            lock(this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (_IAppEvents_SinkHelper helper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                // Released only after every Unadvise, since Unadvise needs the live connection
                // point. Nulling both fields makes a later Dispose or finalizer run stop at the
                // null check.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
    
    /// <summary>
    /// Argument of DisplayWindow; the values 0 to 3 are sent as written, so renaming a member is
    /// harmless but renumbering is not.
    /// </summary>
    public enum eWindow {
        
        MessageWindow = 0,
        
        TraceWindow = 1,
        
        GraphWindow = 2,
        
        SignalWatchWindow = 3,
    }
    
    /// <summary>
    /// Second argument of EnableDisableHandlers; the values 0 to 3 are sent as written, so renaming
    /// a member is harmless but renumbering is not.
    /// </summary>
    public enum eHandlerType {
        
        MessageHandler = 0,
        
        TimerHandler = 1,
        
        KeyHandler = 2,
        
        ErrorHandler = 3,
    }
    
    /// <summary>
    /// Three 4-byte counters at offsets 0, 4 and 8, 12 bytes in all; GetNetworkStatistics fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct sBUSSTATISTICS_USR {
        public uint m_unTotalMsgCount;
        public uint m_unStdMsgCount;
        public uint m_unExtdMsgCount;
    }
    
    /// <summary>
    /// The ID sits at offset 0 and the length byte at offset 4, and Pack=4 pads the struct to 8
    /// bytes; GetMsgInfo fills it for a message name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct sMESSAGESTRUCT {
        public uint m_unMsgID;
        public byte m_ucDataLen;
    }
    
    /// <summary>
    /// Pack=4 puts three padding bytes after m_bTimeTriggered, so the interval sits at offset 4 and
    /// the two key bytes at 8 and 9, 12 bytes in all. Moving m_unTimeInterval changes these
    /// offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagTxBlock_Usr {
        public byte m_bTimeTriggered;
        public uint m_unTimeInterval;
        public byte m_bKeyTriggered;
        public byte m_ucKeyValue;
    }
    
    /// <summary>
    /// The path is stored inline as a fixed buffer of 260 characters, one byte each in the default
    /// ANSI character set, so m_bOverwrite sits at offset 260.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct tagLoggingBlockUsr {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
        public string m_acFilePath;
        public byte m_bOverwrite;
    }
    
    /// <summary>
    /// Two 4-byte IDs at offsets 0 and 4, 8 bytes in all; UpdateFilterSch sends this struct and
    /// GetFilterInFilterSch returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct SFILTER_USR {
        public uint m_unFromMsgID;
        public uint m_unToMsgID;
    }
}
