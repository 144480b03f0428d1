/*
 * Bridges native sheet-connection callbacks into managed handlers and declares the lanlador.dll
 * entry points for a sheet connection. ISheetCallb keeps one native-facing delegate for each of
 * six sheet events. Each delegate ignores its context pointer and calls a managed handler, passing
 * the connection held in m_cnct. The connection-level handlers are handed to the base class
 * through set. createCallbC packs the inherited and own native-facing delegates into an
 * ISheetCallbC for the native side. ISheetCnctC only declares imports: request calls returning an
 * int, *_readres calls that write into caller-supplied handles or ref variables, and getters
 * returning raw pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

class ISheetCallb : CommCallb<ISheetCnct> {

  /// <summary>
  /// Native-facing delegates, one per sheet event. Each is created once in the constructor and kept
  /// in a field, so it stays reachable as long as this adapter does. Every createCallbC call wraps
  /// these same instances.
  /// </summary>
  callb_f m_cbLockC;
  callb_f m_cbListC;
  callb_f m_cbStateC;
  callb_f m_cbValueC;
  callb_f m_cbSizeC;
  callb_f m_cbShiftC;

  /// <summary>
  /// Managed handlers that the native-facing delegates call. None is null after construction: each
  /// starts as an empty lambda and is replaced only by a non-null argument.
  /// </summary>
  cbVoid_f<ISheetCnct> m_cbLockCs;
  cbVoid_f<ISheetCnct> m_cbListCs;
  cbVoid_f<ISheetCnct> m_cbStateCs;
  cbVoid_f<ISheetCnct> m_cbValueCs;
  cbVoid_f<ISheetCnct> m_cbSizeCs;
  cbVoid_f<ISheetCnct> m_cbShiftCs;

  /// <summary>
  /// The short result comes from the connection's own retval, not from state held in this adapter.
  /// </summary>
  protected override short retval(ISheetCnct cnct) {
    return cnct.retval();
  }

  /// <summary>
  /// Takes six sheet-event handlers plus six connection-level handlers for set; any of them may be
  /// null. Example: passing null for size leaves every SizeC invocation a no-op, while a non-null
  /// shift makes each ShiftC invocation call shift(m_cnct).
  /// </summary>
  public unsafe ISheetCallb(cbVoid_f<ISheetCnct> lck, cbVoid_f<ISheetCnct> list, cbVoid_f<ISheetCnct> state, cbVoid_f<ISheetCnct> value, cbVoid_f<ISheetCnct> size, cbVoid_f<ISheetCnct> shift, cbVoid_f<ISheetCnct> connect, cbVoid_f<ISheetCnct> disconn, cbVoid_f<ISheetCnct> abort, cbVoid_f<ISheetCnct> open, cbVoid_f<ISheetCnct> close, cbInt16_f<ISheetCnct> respond)
  {
    // These lambdas read the handler field and m_cnct when they are invoked, not when they are
    // created. Handlers assigned further down and a connection set later are therefore still used.
    // The ctxt pointer is ignored.
    m_cbLockC = (void* ctxt) => { m_cbLockCs(m_cnct); };
    m_cbListC = (void* ctxt) => { m_cbListCs(m_cnct); };
    m_cbStateC = (void* ctxt) => { m_cbStateCs(m_cnct); };
    m_cbValueC = (void* ctxt) => { m_cbValueCs(m_cnct); };
    m_cbSizeC = (void* ctxt) => { m_cbSizeCs(m_cnct); };
    m_cbShiftC = (void* ctxt) => { m_cbShiftCs(m_cnct); };
    // Empty defaults mean an event with no handler does nothing, instead of throwing
    // NullReferenceException on a null delegate.
    m_cbLockCs = (ISheetCnct cnct) => {};
    m_cbListCs = (ISheetCnct cnct) => {};
    m_cbStateCs = (ISheetCnct cnct) => {};
    m_cbValueCs = (ISheetCnct cnct) => {};
    m_cbSizeCs = (ISheetCnct cnct) => {};
    m_cbShiftCs = (ISheetCnct cnct) => {};
    set(connect, disconn, abort, open, close, respond);
    // A null argument keeps the empty default, so callers can pass null for events they do not
    // handle.
    if (lck != null) m_cbLockCs = lck;
    if (list != null) m_cbListCs = list;
    if (state != null) m_cbStateCs = state;
    if (value != null) m_cbValueCs = value;
    if (size != null) m_cbSizeCs = size;
    if (shift != null) m_cbShiftCs = shift;
  }

  /// <summary>
  /// Builds a new ISheetCallbC on each call, wrapping the six inherited connection delegates and
  /// the six sheet delegates in Callb values. The delegates are the instances stored on this
  /// adapter, so keeping the adapter alive keeps them reachable.
  /// </summary>
  public ISheetCallbC createCallbC() {
    return new ISheetCallbC() {
      m_cbConnect = new Callb(m_cbConnectC),
      m_cbDisconn = new Callb(m_cbDisconnC),
      m_cbAbort = new Callb(m_cbAbortC),
      m_cbOpen = new Callb(m_cbOpenC),
      m_cbClose = new Callb(m_cbCloseC),
      m_cbRespond = new Callb(m_cbRespondC),
      m_cbLock = new Callb(m_cbLockC), 
      m_cbList = new Callb(m_cbListC), 
      m_cbState = new Callb(m_cbStateC), 
      m_cbValue = new Callb(m_cbValueC), 
      m_cbSize = new Callb(m_cbSizeC), 
      m_cbShift = new Callb(m_cbShiftC)
    };
  }
}

/// <summary>
/// Holds only protected static P/Invoke declarations for a sheet connection, so only this class and
/// its subclasses can call them.
/// </summary>
public class ISheetCnctC : CommCnct {
  /// <summary>
  /// Creates the native connection from a callback table passed by reference and returns its raw
  /// pointer.
  /// </summary>
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_new (ref ISheetCallbC cb);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetCnctC_delete (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getValuedef", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getValuedef (System.Runtime.InteropServices.HandleRef self);
  /// <summary>
  /// join takes a 64-bit context value and returns an int, as the other request calls do.
  /// </summary>
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_join", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_join (System.Runtime.InteropServices.HandleRef self, ulong sctxt);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_leave", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_leave (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_release", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_release (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_suppress", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_suppress (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_select", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_select (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef itm);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_selectall", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_selectall (System.Runtime.InteropServices.HandleRef self, uint mode);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_update_value", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_update_value (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_query_state", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_query_state (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef items, System.Runtime.InteropServices.HandleRef fields);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_query_value", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern int ISheetCnctC_query_value (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef items, System.Runtime.InteropServices.HandleRef tbl, System.Runtime.InteropServices.HandleRef fields);
  /// <summary>
  /// The *_readres calls return nothing and deliver their output through ref variables or
  /// caller-owned handles. join_readres writes a uint; release_readres fills an item-list handle, a
  /// size handle and two doubles.
  /// </summary>
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_join_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetCnctC_join_readres (System.Runtime.InteropServices.HandleRef self, ref uint lck);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_release_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetCnctC_release_readres (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef itemlist, System.Runtime.InteropServices.HandleRef size, ref double shift, ref double cylw);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_query_state_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetCnctC_query_state_readres (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef qryres);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_query_value_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetCnctC_query_value_readres (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef qryres);
  /// <summary>
  /// The lock, list, state, value, size and shift getters return bare IntPtr values, not managed
  /// wrappers.
  /// </summary>
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getLock", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getLock (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getList", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getList (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getState", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getState (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getValue", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getValue (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getSize", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getSize (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetCnctC_getShift", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetCnctC_getShift (System.Runtime.InteropServices.HandleRef self);

  /// <summary>
  /// Sets no field and does not call ISheetCnctC_new, so a plain instance has no native object.
  /// </summary>
  public ISheetCnctC() {}
}
}
