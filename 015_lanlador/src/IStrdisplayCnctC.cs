/*
 * Managed wrappers around a native display-connection library. Three value classes each own one
 * native object, which the constructor creates and the finalizer releases, and each offers clear,
 * copy, equal and a typed get/set that passes data as a bool or through a Str. CommCallb and
 * IStrdisplayCallb hold two layers of delegates: parameterless forwarders meant for native code,
 * which call user-supplied handlers typed on the connection, so native events reach managed code
 * with the connection attached. createCallbC packs the forwarders into the table that
 * IStrdisplayCnctC_new takes by reference. CommCnct maps generic connection calls onto native
 * entry points through a handle it only reads, and IStrdisplayCnctC adds the display-specific
 * entry points.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{

/// <summary>
/// Owns one native lock object through m_hndl. The pointer comes from IStrdisplayLockC_new in the
/// parameterless constructor and goes to IStrdisplayLockC_delete in the finalizer, so each instance
/// frees the object it allocated.
/// </summary>
public class IStrdisplayLockC {
  /// <summary>
  /// HandleRef pairs the native pointer with this wrapper, so the wrapper stays reachable while a
  /// native call that receives it is running and the finalizer cannot delete the object in the
  /// middle of that call.
  /// </summary>
  internal HandleRef m_hndl;
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayLockC_new();
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayLockC_delete(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_clear", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayLockC_clear(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayLockC_copy(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_equal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayLockC_equal(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_getState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayLockC_getState(HandleRef self, ref uint buf);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayLockC_setState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayLockC_setState(HandleRef self, uint val);

  /// <summary>
  /// Builds an independent copy instead of adopting p. this() first allocates a fresh native
  /// object, then the state read from p is written into it. If p holds state 1, buf becomes 1 and
  /// the new object is set to 1. p is never deleted here, so it stays owned by whoever created it.
  /// </summary>
  protected IStrdisplayLockC(HandleRef p) :
    this () { uint buf = 0;
    IStrdisplayLockC_getState (p, ref buf) ;
    IStrdisplayLockC_setState (m_hndl, buf) ;}
  protected IStrdisplayLockC () {
    m_hndl = new HandleRef (this, IStrdisplayLockC_new()) ;
  }
  /// <summary>
  /// Both constructors go through the parameterless one, so the pointer passed to delete was
  /// allocated by this wrapper; the call runs on the finalizer thread once the wrapper is
  /// unreachable.
  /// </summary>
  ~IStrdisplayLockC () {
    IStrdisplayLockC_delete (m_hndl) ;
  }
};

/// <summary>
/// Every operation here acts on the m_hndl inherited from the base, so allocation and release stay
/// entirely in IStrdisplayLockC.
/// </summary>
public class IStrdisplayLock : IStrdisplayLockC{
  /// <summary>
  /// Lets code in this assembly wrap a native lock by copying its state into a new object, so the
  /// result does not depend on p after construction.
  /// </summary>
  internal IStrdisplayLock (HandleRef p) : base (p) {}

public IStrdisplayLock () : base() {}
/// <summary>
/// base() allocates a fresh native object and copy then fills it from o. A null o throws
/// NullReferenceException when o.m_hndl is read.
/// </summary>
public IStrdisplayLock (IStrdisplayLock o) : base() {
    copy (o) ;
  }


public void clear () {
  IStrdisplayLockC_clear (m_hndl) ;
}

/// <summary>
/// o must not be null, because its handle is read directly to make the native comparison.
/// </summary>
public bool equal (IStrdisplayLock o) {
  return IStrdisplayLockC_equal (m_hndl, o.m_hndl) != 0;
}

/// <summary>
/// This object is passed as self and receives the contents; o is passed as the source.
/// </summary>
public void copy (IStrdisplayLock o) {
  IStrdisplayLockC_copy (m_hndl, o.m_hndl) ;
}

public bool getState () {
  // buf starts at 0 and native code overwrites it. Any nonzero state reads as true, so a native
  // value of 2 also returns true.
  uint buf = 0;
  IStrdisplayLockC_getState (m_hndl, ref buf) ;
  return buf != 0;
}

public void setState (bool val) {
  // Encodes the flag as exactly 1 or 0, so getState after setState(true) returns true.
  IStrdisplayLockC_setState (m_hndl, val?1U:0U) ;
}
};

/// <summary>
/// Uses the same ownership pattern as IStrdisplayLockC, but the value is a string passed through a
/// Str object's handle instead of a plain integer.
/// </summary>
public class IStrdisplayInfoC {
  internal HandleRef m_hndl;
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayInfoC_new();
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayInfoC_delete(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_clear", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayInfoC_clear(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayInfoC_copy(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_equal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayInfoC_equal(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_getData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayInfoC_getData(HandleRef self, HandleRef buf);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayInfoC_setData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayInfoC_setData(HandleRef self, HandleRef val);

  /// <summary>
  /// The copy from p goes through a temporary Str: getData fills tmp_getD from p, then setData
  /// writes it into the newly created object, so the string is never turned into a managed string
  /// on the way.
  /// </summary>
  protected IStrdisplayInfoC(HandleRef p) :
    this () { Str tmp_getD = new Str();
    IStrdisplayInfoC_getData (p, tmp_getD.m_hndl) ;
    IStrdisplayInfoC_setData (m_hndl, tmp_getD.m_hndl) ;}
  protected IStrdisplayInfoC () {
    m_hndl = new HandleRef (this, IStrdisplayInfoC_new()) ;
  }
  ~IStrdisplayInfoC () {
    IStrdisplayInfoC_delete (m_hndl) ;
  }
};

public class IStrdisplayInfo : IStrdisplayInfoC{
  internal IStrdisplayInfo (HandleRef p) : base (p) {}

public IStrdisplayInfo () : base() {}
public IStrdisplayInfo (IStrdisplayInfo o) : base() {
    copy (o) ;
  }


public void clear () {
  IStrdisplayInfoC_clear (m_hndl) ;
}

public bool equal (IStrdisplayInfo o) {
  return IStrdisplayInfoC_equal (m_hndl, o.m_hndl) != 0;
}

public void copy (IStrdisplayInfo o) {
  IStrdisplayInfoC_copy (m_hndl, o.m_hndl) ;
}

public string getData () {
// The native getter writes into the handle of a fresh Str, and ToString produces the returned
// managed string; each call allocates a new Str.
Str getD = new Str();
  IStrdisplayInfoC_getData (m_hndl, getD.m_hndl) ;
  return getD.ToString();
}

public void setData (string val) {
// val is wrapped in a Str so that native code receives a handle rather than the managed string.
Str setD = new Str(val);
  IStrdisplayInfoC_setData (m_hndl, setD.m_hndl) ;
}
};

/// <summary>
/// Has the same shape as IStrdisplayInfoC, but goes through the IStrdisplayValueC entry points, so
/// info and value are separate native objects.
/// </summary>
public class IStrdisplayValueC {
  internal HandleRef m_hndl;
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayValueC_new();
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayValueC_delete(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_clear", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayValueC_clear(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayValueC_copy(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_equal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayValueC_equal(HandleRef self, HandleRef o);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_getData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayValueC_getData(HandleRef self, HandleRef buf);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayValueC_setData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayValueC_setData(HandleRef self, HandleRef val);

  /// <summary>
  /// Copies p's string into the newly allocated object through a temporary Str, exactly as the info
  /// wrapper does.
  /// </summary>
  protected IStrdisplayValueC(HandleRef p) :
    this () { Str tmp_getD = new Str();
    IStrdisplayValueC_getData (p, tmp_getD.m_hndl) ;
    IStrdisplayValueC_setData (m_hndl, tmp_getD.m_hndl) ;}
  protected IStrdisplayValueC () {
    m_hndl = new HandleRef (this, IStrdisplayValueC_new()) ;
  }
  ~IStrdisplayValueC () {
    IStrdisplayValueC_delete (m_hndl) ;
  }
};

public class IStrdisplayValue : IStrdisplayValueC{
  internal IStrdisplayValue (HandleRef p) : base (p) {}

public IStrdisplayValue () : base() {}
public IStrdisplayValue (IStrdisplayValue o) : base() {
    copy (o) ;
  }


public void clear () {
  IStrdisplayValueC_clear (m_hndl) ;
}

public bool equal (IStrdisplayValue o) {
  return IStrdisplayValueC_equal (m_hndl, o.m_hndl) != 0;
}

public void copy (IStrdisplayValue o) {
  IStrdisplayValueC_copy (m_hndl, o.m_hndl) ;
}

public string getData () {
Str getD = new Str();
  IStrdisplayValueC_getData (m_hndl, getD.m_hndl) ;
  return getD.ToString();
}

public void setData (string val) {
Str setD = new Str(val);
  IStrdisplayValueC_setData (m_hndl, setD.m_hndl) ;
}
};

/// <summary>
/// Two-stage callback holder. Each m_cb*C field is a parameterless forwarder that calls the
/// matching typed handler m_cb*Cs with the connection stored in m_cnct. The forwarders read m_cnct
/// and the handler fields only when invoked, so replacing a handler or setting m_cnct later changes
/// what the next callback reaches without rebuilding the forwarders.
/// </summary>
public class CommCallb<Cnct> {
  /// <summary>
  /// Starts as default(Cnct), which is null for a class type; until it is assigned, every handler
  /// receives that default value.
  /// </summary>
  internal Cnct m_cnct;
  public callb_f m_cbConnectC;
  public callb_f m_cbDisconnC;
  public callb_f m_cbAbortC;
  public callb_f m_cbOpenC;
  public callb_f m_cbCloseC;
  public callb_f m_cbRespondC;
  protected cbVoid_f<Cnct> m_cbConnectCs;
  protected cbVoid_f<Cnct> m_cbDisconnCs;
  protected cbVoid_f<Cnct> m_cbAbortCs;
  protected cbVoid_f<Cnct> m_cbOpenCs;
  protected cbVoid_f<Cnct> m_cbCloseCs;
  protected cbInt16_f<Cnct> m_cbRespondCs;

  /// <summary>
  /// Supplies the value passed to the respond handler. The base returns -1 for every connection,
  /// and a subclass can override it to ask the connection itself.
  /// </summary>
  protected virtual short retval (Cnct cnct) {
    return -1;
  }

  /// <summary>
  /// The forwarders are created before the handler fields are filled; this works because the
  /// lambdas read those fields only when invoked. Every handler then starts as a no-op, so an event
  /// with no handler is silently ignored.
  /// </summary>
  protected unsafe CommCallb () {
    m_cnct = default(Cnct);
    m_cbConnectC = delegate { m_cbConnectCs (m_cnct); };
    m_cbDisconnC = delegate { m_cbDisconnCs (m_cnct); };
    m_cbAbortC = delegate { m_cbAbortCs (m_cnct); };
    m_cbOpenC = delegate { m_cbOpenCs (m_cnct); };
    m_cbCloseC = delegate { m_cbCloseCs (m_cnct); };
    // retval(m_cnct) is evaluated on each respond callback, not once here, so the value reflects
    // the connection at that moment. With the base implementation the handler always receives -1.
    m_cbRespondC = delegate { m_cbRespondCs (m_cnct, retval (m_cnct)); };
    m_cbConnectCs = delegate (Cnct cnct) {} ;
    m_cbDisconnCs = delegate (Cnct cnct) {} ;
    m_cbAbortCs = delegate (Cnct cnct) {} ;
    m_cbOpenCs = delegate (Cnct cnct) {} ;
    m_cbCloseCs = delegate (Cnct cnct) {} ;
    m_cbRespondCs = delegate (Cnct cnct, short retval) {} ;
  }

  /// <summary>
  /// A null argument leaves the current handler in place, so callers can replace only some events:
  /// set(h, null, null, null, null, null) changes only the connect handler.
  /// </summary>
  public void set (cbVoid_f <Cnct> connect, cbVoid_f <Cnct> disconn, cbVoid_f <Cnct> abort, cbVoid_f <Cnct> open, cbVoid_f <Cnct> close, cbInt16_f <Cnct> respond) {
    if (connect != null) m_cbConnectCs = connect;
    if (disconn != null) m_cbDisconnCs = disconn;
    if (abort != null) m_cbAbortCs = abort;
    if (open != null) m_cbOpenCs = open;
    if (close != null) m_cbCloseCs = close;
    if (respond != null) m_cbRespondCs = respond;
  }
};

/// <summary>
/// Adds lock, info and value events to the six common ones, and makes respond report the
/// connection's own retval.
/// </summary>
internal class IStrdisplayCallb : CommCallb<IStrdisplayCnct> {
  private callb_f m_cbLockC;
  private callb_f m_cbInfoC;
  private callb_f m_cbValueC;
  private cbVoid_f<IStrdisplayCnct> m_cbLockCs;
  private cbVoid_f<IStrdisplayCnct> m_cbInfoCs;
  private cbVoid_f<IStrdisplayCnct> m_cbValueCs;

  /// <summary>
  /// cnct is m_cnct, so the connection must be assigned before a respond callback arrives; a null
  /// connection would throw here.
  /// </summary>
  protected override short retval (IStrdisplayCnct cnct) {
    return cnct.retval();
  }


  /// <summary>
  /// The base constructor has already installed no-op handlers for the six common events. This body
  /// adds the three display forwarders and their no-op defaults first, then lets set and the null
  /// checks replace only the handlers actually supplied. Doing the checks before the defaults would
  /// overwrite the supplied handlers with no-ops.
  /// </summary>
  public unsafe IStrdisplayCallb (cbVoid_f <IStrdisplayCnct> lck, cbVoid_f <IStrdisplayCnct> info, cbVoid_f <IStrdisplayCnct> value, cbVoid_f <IStrdisplayCnct> connect, cbVoid_f <IStrdisplayCnct> disconn, cbVoid_f <IStrdisplayCnct> abort, cbVoid_f <IStrdisplayCnct> open, cbVoid_f <IStrdisplayCnct> close, cbInt16_f <IStrdisplayCnct> respond) {
    m_cbLockC = delegate { m_cbLockCs (m_cnct); };
    m_cbInfoC = delegate { m_cbInfoCs (m_cnct); };
    m_cbValueC = delegate { m_cbValueCs (m_cnct); };
    m_cbLockCs = delegate (IStrdisplayCnct cnct) {};
    m_cbInfoCs = delegate (IStrdisplayCnct cnct) {};
    m_cbValueCs = delegate (IStrdisplayCnct cnct) {};
    
    set (connect, disconn, abort, open, close, respond);
    if (lck != null) m_cbLockCs = lck;
    if (info != null) m_cbInfoCs = info;
    if (value != null) m_cbValueCs = value;
  }


  public IStrdisplayCallbC createCallbC () {
  // Wraps each of the nine forwarders in a new Callb and returns them as one table. The forwarders
  // are wrapped rather than the user handlers, so handlers changed later through set are still
  // reached.
  return new IStrdisplayCallbC () { m_cbConnect = new Callb(m_cbConnectC), m_cbDisconn = new Callb(m_cbDisconnC), m_cbAbort = new Callb(m_cbAbortC), m_cbOpen = new Callb(m_cbOpenC), m_cbClose = new Callb(m_cbCloseC), m_cbRespond = new Callb(m_cbRespondC), m_cbLock = new Callb(m_cbLockC), m_cbInfo = new Callb(m_cbInfoC), m_cbValue = new Callb(m_cbValueC) };
  }
};

/// <summary>
/// Holds the native entry points shared by every connection kind. It declares no handle of its own;
/// each function takes the connection as self.
/// </summary>
public class CommCnctC {
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_trace", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommCnctC_trace(HandleRef self, uint on);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_abort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommCnctC_abort(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_retval", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern short CommCnctC_retval(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_getName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr CommCnctC_getName(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_isattached", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint CommCnctC_isattached(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_isconnected", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint CommCnctC_isconnected(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_isopen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint CommCnctC_isopen(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_isready", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint CommCnctC_isready(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_istraced", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint CommCnctC_istraced(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_setName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int CommCnctC_setName(HandleRef self, HandleRef name);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_attach", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int CommCnctC_attach(HandleRef self, HandleRef name);
  [DllImport("lanlador.dll", EntryPoint = "CommCnctC_detach", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommCnctC_detach(HandleRef self);
};

/// <summary>
/// Maps each generic connection call onto those entry points using m_hndl, which this class reads
/// but never assigns.
/// </summary>
public class CommCnct : CommCnctC {
  protected HandleRef m_hndl;

public void trace (bool on) {
  // Encodes the flag as 1 or 0 for the native call.
  CommCnctC_trace (m_hndl, on?1U:0U);
}

public void abort () {
  CommCnctC_abort (m_hndl) ;
}

public short retval () {
  return CommCnctC_retval (m_hndl) ;
}

public string getName () {
  // The native getter returns a pointer, which is wrapped in a Str and converted to a managed
  // string.
  Str getName = new Str(CommCnctC_getName (m_hndl));
  return getName.ToString();
}

public bool isattached () {
  // All the status queries follow the same rule: any nonzero native result is true.
  return CommCnctC_isattached (m_hndl) != 0;
}

public bool isconnected () {
  return CommCnctC_isconnected (m_hndl) != 0;
}

public bool isopen () {
  return CommCnctC_isopen (m_hndl) != 0;
}

public bool isready () {
  return CommCnctC_isready (m_hndl) != 0;
}

public bool istraced () {
  return CommCnctC_istraced (m_hndl) != 0;
}

public int setName (string name) {
Str setName = new Str(name);
  // Returns the native int result unchanged; no exception is raised, so callers must check the
  // value.
  return CommCnctC_setName (m_hndl, setName.m_hndl) ;
}

/// <summary>
/// The default argument sends an empty name through the same Str path, and the native int result is
/// returned as it is.
/// </summary>
public int attach (string name = "" ) {
Str attachName = new Str(name);
  return CommCnctC_attach (m_hndl, attachName.m_hndl);
}

public void detach () {
  CommCnctC_detach (m_hndl) ;
}
};

/// <summary>
/// Declares the display-specific entry points on top of CommCnct. Construction takes the callback
/// table by reference and join takes a ulong context. The _readres functions return results through
/// a ref uint or through info and value handles, and getLock, getInfo and getValue return raw
/// pointers that this class leaves unwrapped.
/// </summary>
public class IStrdisplayCnctC : CommCnct {
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayCnctC_new(ref IStrdisplayCallbC cb);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayCnctC_delete(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_join", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int IStrdisplayCnctC_join(HandleRef self, ulong sctxt);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_leave", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int IStrdisplayCnctC_leave(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_release", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int IStrdisplayCnctC_release(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_suppress", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern int IStrdisplayCnctC_suppress(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_join_readres", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayCnctC_join_readres(HandleRef self, ref uint lck);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_release_readres", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayCnctC_release_readres(HandleRef self, HandleRef info, HandleRef value);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_getLock", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayCnctC_getLock(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_getInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayCnctC_getInfo(HandleRef self);
  [DllImport("lanlador.dll", EntryPoint = "IStrdisplayCnctC_getValue", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IStrdisplayCnctC_getValue(HandleRef self);
};

}
