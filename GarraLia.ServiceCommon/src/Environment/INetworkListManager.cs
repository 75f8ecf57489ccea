/*
 * Declares COM interop types for the Windows Network List Manager: two interfaces with members,
 * one empty network interface and a creatable class bound to a class id. Creating
 * NetworkListManagerClass starts the native object, and each call on it goes through the
 * INetworkListManager slots. Networks and connections come back as COM objects typed as INetwork
 * or INetworkConnection. Collections come back as plain IEnumerable, so their items arrive as
 * object and must be cast.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
 
namespace GarraLia.ServiceCommon.Environment
{
    /// <summary>
    /// The Network List Manager interface that NetworkListManagerClass implements; the members
    /// follow its vtable order (DispId 1 to 7).
    /// </summary>
    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"),
     TypeLibType((short)0x1040)]
    internal interface INetworkListManager
    {
        /// <summary>
        /// The runtime wraps the native enumerator; Flags is passed through unchanged to select
        /// which networks are listed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        IEnumerable GetNetworks([In] NetworkConnectivityLevels Flags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        INetwork GetNetwork([In] Guid gdNetworkId);
        /// <summary>
        /// Items are returned as object, so callers cast each one to the connection interface they
        /// need.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        IEnumerable GetNetworkConnections();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        INetworkConnection GetNetworkConnection([In] Guid gdNetworkConnectionId);
        /// <summary>
        /// No value is cached here; each read of this getter makes a fresh call into the native
        /// object.
        /// </summary>
        [DispId(5)]
        bool IsConnectedToInternet { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; }
        [DispId(6)]
        bool IsConnected { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        ConnectivityStates GetConnectivity();
    }

    /// <summary>
    /// A network as returned by the Network List Manager. Nothing calls its members, so none are
    /// declared; any added must follow the vtable order of INetwork in netlistmgr.idl.
    /// </summary>
    [ComImport, Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B"),
     TypeLibType((short)0x1040)]
    internal interface INetwork
    {
    }

    /// <summary>
    /// A single network connection. Calls bind by vtable slot in declaration order, so inserting,
    /// removing or reordering members would call a different native method.
    /// </summary>
    [ComImport, Guid("DCB00005-570F-4A9B-8D69-199FDBA5723B"),
     TypeLibType((short)0x1050)]
    internal interface INetworkConnection
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        INetwork GetNetwork();
        bool IsConnectedToInternet { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        bool IsConnected { [MethodImpl(MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        ConnectivityStates GetConnectivity();
        [MethodImpl(MethodImplOptions.InternalCall)]
        Guid GetConnectionId();
        [MethodImpl(MethodImplOptions.InternalCall)]
        Guid GetAdapterId();
        [MethodImpl(MethodImplOptions.InternalCall)]
        DomainType GetDomainType();
    }
 
    /// <summary>
    /// Instantiating this class with new creates the COM object from this Guid; on a machine where
    /// the class is not registered, construction throws a COMException.
    /// </summary>
    [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"),
     ClassInterface(ClassInterfaceType.None)]
    internal class NetworkListManagerClass : INetworkListManager
    {

        /// <summary>
        /// These extern members have no bodies and their order here need not match the interface,
        /// because calls are routed to the native object through INetworkListManager.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(3)]
        public virtual extern IEnumerable GetNetworkConnections();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1)]
        public virtual extern IEnumerable GetNetworks([In] NetworkConnectivityLevels Flags);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2)]
        public virtual extern INetwork GetNetwork([In] Guid gdNetworkId);
        [DispId(6)]
        public virtual extern bool IsConnected { [MethodImpl(MethodImplOptions.InternalCall), DispId(6)] get; }
        [DispId(5)]
        public virtual extern bool IsConnectedToInternet { [MethodImpl(MethodImplOptions.InternalCall), DispId(5)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern ConnectivityStates GetConnectivity();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        public virtual extern INetworkConnection GetNetworkConnection([In] Guid gdNetworkConnectionId);
    }
}
