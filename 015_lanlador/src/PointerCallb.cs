/*
 * Wraps the native pointer-lock objects, connections and service callbacks of lanlador.dll for
 * managed code. IPointerLockC and IPointerLock each own one native object through m_hndl and turn
 * its uint state into a bool. IPointerCnct builds an IPointerCallb and links it back to itself. It
 * then turns that into a struct of delegates and passes the struct to the native constructor, so
 * native events return through the lambdas to the user's handlers. IPointerServc does the same on
 * the service side, unpacking native argument structs into managed values before calling the
 * stored handlers.
 */
using System;
using System.Runtime.InteropServices;
namespace lanlador {
public class IPointerLockC {
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern System.IntPtr
		IPointerLockC_new();
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IPointerLockC_delete(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IPointerLockC_clear(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IPointerLockC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern uint
		IPointerLockC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IPointerLockC_getState(HandleRef self, ref System.UInt32 buf);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IPointerLockC_setState(HandleRef self, System.UInt32 val);
	/**public fields*/
internal HandleRef m_hndl;
	/**constructor*/
protected IPointerLockC(HandleRef p): this() {
	/**attributes**/
	UInt32 tmpstate = new UInt32();
	/**call*/
	IPointerLockC_getState(p,ref tmpstate);
	// Writes the state read from p into the object that this() has just allocated. The wrapper
	// therefore holds a copy of p's state, and m_hndl never refers to p's native object.
	IPointerLockC_setState(m_hndl, tmpstate);
}
protected IPointerLockC() {
	// HandleRef ties the native pointer to this wrapper, which keeps the wrapper reachable for the
	// length of each P/Invoke call that uses m_hndl.
	m_hndl = new HandleRef(this, IPointerLockC_new());
}
	/**destructor*/
~IPointerLockC() {
	// Frees the native object when the wrapper is collected; no other shown member releases it.
	IPointerLockC_delete(m_hndl);
}
}//IPointerLockC
public class IPointerLock: IPointerLockC {
	/**private and protected methods and fields*/
/**constructor*/
internal IPointerLock(HandleRef p): base(p) {
}
	/**constructors*/
public IPointerLock() {
}
public IPointerLock(IPointerLock o) {
	// base() has already allocated a separate native object, and copy fills it from o, so the two
	// wrappers never share a handle.
	copy(o);
}
	/**methods*/
public void clear() {
	IPointerLockC_clear(m_hndl);
}
public bool equal(IPointerLock o) {
	// The native side answers with a uint, and any nonzero value counts as equal.
	return IPointerLockC_equal(m_hndl, o.m_hndl)!=0;
}
public void copy(IPointerLock o) {
	IPointerLockC_copy(m_hndl, o.m_hndl);
}
public bool getState() {
	UInt32 state = 0;
	IPointerLockC_getState(m_hndl, ref state);
	// Any nonzero native state maps to true, while setState only ever writes 0 or 1.
	return state!=0; 
}
public void setState(bool val) {
	IPointerLockC_setState(m_hndl, val?1u:0u);
}
}//IPointerLock
class IPointerCallb: CommCallb<IPointerCnct> {
	/**public fields*/
/**constructors*/
public unsafe IPointerCallb(cbVoid_f<IPointerCnct> lck, cbVoid_f<IPointerCnct> connect, cbVoid_f<IPointerCnct> disconn, cbVoid_f<IPointerCnct> abort, cbVoid_f<IPointerCnct> open, cbVoid_f<IPointerCnct> close, cbInt16_f<IPointerCnct> respond) {
	// This is the function handed to native code. It ignores the native argument and reads m_cnct
	// at call time, so the owning connection must set m_cnct before native code can fire it.
	m_cbLockC = (_) => {
		m_cbLockCs(m_cnct);
	};
	// Starts as a no-op so the lambda above never calls null when lck is null; a non-null lck
	// replaces it after the base handlers are set.
	m_cbLockCs = (_) => { };
	set(connect, disconn, abort, open, close, respond);
	if (lck!=null) m_cbLockCs = lck;
}
/**methods*/
public IPointerCallbC createCallbC() {
	// Wraps each managed callback for marshalling into the native callback table. The returned
	// struct must stay referenced while native code may call these pointers, and IPointerCnct does
	// this through m_callbC.
	IPointerCallbC cb = new IPointerCallbC();
	cb.m_cbConnect = new Callb(m_cbConnectC);
	cb.m_cbDisconn = new Callb(m_cbDisconnC);
	cb.m_cbAbort = new Callb(m_cbAbortC);
	cb.m_cbOpen = new Callb(m_cbOpenC);
	cb.m_cbClose = new Callb(m_cbCloseC);
	cb.m_cbRespond = new Callb(m_cbRespondC);
	cb.m_cbLock = new Callb(m_cbLockC);
	return cb;
}

/**protected internal fields */
/**private and protected methods and fields*/
	/**virtual functions from parent*/
protected override short retval(IPointerCnct cnct) {
	return cnct.retval();
}
	/**call functions from C/C++*/
	/**private members*/
callb_f m_cbLockC;
cbVoid_f<IPointerCnct> m_cbLockCs;
	/**private static members*/
}//IPointerCallb
public class IPointerCnctC : CommCnct {
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern System.IntPtr	
	IPointerCnctC_new(ref IPointerCallbC cb);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IPointerCnctC_delete(HandleRef self);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IPointerCnctC_join(HandleRef self, UInt64 sctxt);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IPointerCnctC_leave(HandleRef self);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IPointerCnctC_deliver(HandleRef self, HandleRef val);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IPointerCnctC_join_readres(HandleRef self, ref System.UInt32 lck);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern IntPtr
	IPointerCnctC_getLock(HandleRef self);
/**public constructor*/
/**public fields*/
public IPointerCnctC() {
}
/**internal constructor*/
/**destructor*/
}//IPointerCnctC
public class IPointerCnct: IPointerCnctC {
IPointerCallb	m_callb;
IPointerCallbC	m_callbC; /* must survive for the full runtime! */
/// <summary>
/// Handle to the lock object owned by the native connection, fetched once in the constructor;
/// getLock copies from it instead of exposing it.
/// </summary>
HandleRef	m_lock;
/**constructors*/
public IPointerCnct(
		cbVoid_f<IPointerCnct> lck=null,
		cbVoid_f<IPointerCnct> connect=null,
		cbVoid_f<IPointerCnct> disconn=null,
		cbVoid_f<IPointerCnct> abort=null,
		cbVoid_f<IPointerCnct> open=null,
		cbVoid_f<IPointerCnct> close=null,
		cbInt16_f<IPointerCnct> respond=null) {
	m_callb = new IPointerCallb(lck, connect, disconn, abort, open, close, respond);
	// Set before createCallbC and before the native object exists, so any callback arriving from
	// IPointerCnctC_new onward finds this connection.
	m_callb.m_cnct = this;
	m_callbC = m_callb.createCallbC();
	// The delegate struct goes to native code by reference; keeping it in a field stops the
	// garbage collector from reclaiming its delegates.
	m_hndl = new HandleRef(this, IPointerCnctC_new(ref m_callbC));
	// Must follow the assignment of m_hndl, because the lock is obtained from the native
	// connection.
	m_lock = new HandleRef(this, IPointerCnctC_getLock(m_hndl));
}
/**destructor*/
~IPointerCnct() {
	IPointerCnctC_delete(m_hndl);
}
/**methods*/
public int join(ulong sctxt) {
	return IPointerCnctC_join(m_hndl, sctxt);
}
public int leave() {
	return IPointerCnctC_leave(m_hndl);
}
public int deliver(string val) {
	Str tmpval = new Str(val);
	return IPointerCnctC_deliver(m_hndl, tmpval.m_hndl);
}
public void join_readres(ref bool lck) {
	UInt32 tmplck = 0;
	IPointerCnctC_join_readres(m_hndl, ref tmplck);
	// lck is always overwritten: any nonzero native value becomes true.
	lck=tmplck!=0;
}
public IPointerLock getLock() {
	// Returns a fresh IPointerLock that holds a copy of the lock's current state, so setState on
	// the result does not change the connection's lock.
	return new IPointerLock(m_lock);
}

}//IPointerCnct
class IPointerServc: CommServc<IPointerAcpt> {
	/**public fields*/
public unsafe IPointerServc(
		setUint64_f<IPointerAcpt> join,
		callVoid_f<IPointerAcpt> leave,
		setString_f<IPointerAcpt> deliver,
		getBool_f<IPointerAcpt> attachreq,
		callVoid_f<IPointerAcpt> attachackn,
		callVoid_f<IPointerAcpt> detach,
		callVoid_f<IPointerAcpt> abort
		) {
	// The dispatch methods are wrapped once and kept in fields, so the delegates handed out by
	// createServcC stay reachable while native code holds them.
	m_joinC = new servc_f(joinC);
	m_leaveC = new servc_f(leaveC);
	m_deliverC = new servc_f(deliverC);
	m_joinCs = join;
	m_leaveCs = leave;
	m_deliverCs = deliver;
	set(attachreq, attachackn, detach, abort);
}
public IPointerServcC createServcC() {
	IPointerServcC r = new IPointerServcC();
	r.m_attachreq = new Servc(m_attachreqC);
	r.m_attachackn = new Servc(m_attachacknC);
	r.m_detach = new Servc(m_detachC);
	r.m_abort = new Servc(m_abortC);
	r.m_join = new Servc(m_joinC);
	r.m_leave = new Servc(m_leaveC);
	r.m_deliver = new Servc(m_deliverC);
	return r;
}
	/**methods*/
	/**attributes*/

	/**protected internal fields */
	/**private and protected methods and fields*/
	/**virtual functions from parent*/
	/**call functions from C/C++*/
  private unsafe void joinC(void* ctxt, void* args) {
    setUint64Args* ar = (setUint64Args*)(args);
    // The cctxt pointer from the native argument struct becomes a Cltpctxt, and the 64-bit value
    // is passed on unchanged.
    m_joinCs(m_acpt, new Cltpctxt(ar->cctxt), ar->value);
  }
  private unsafe void leaveC(void* ctxt, void* args) {
    callVoidArgs* ar = (callVoidArgs*)(args);
    m_leaveCs(m_acpt, new Cltpctxt(ar->cctxt));
  }
  private unsafe void deliverC(void* ctxt, void* args) {
    setStringArgs* ar = (setStringArgs*)(args);
		// The native string is wrapped in Str and converted to a managed string, so the handler
		// never touches native memory.
		Str tmpvalue = new Str(ar->value);
    m_deliverCs(m_acpt, new Cltpctxt(ar->cctxt), tmpvalue.ToString());
  }
	/**private members*/
servc_f m_joinC;
servc_f m_leaveC;
servc_f m_deliverC;
setUint64_f<IPointerAcpt> m_joinCs;
callVoid_f<IPointerAcpt> m_leaveCs;
setString_f<IPointerAcpt> m_deliverCs;
	/**private static members*/
}//IPointerServc
} // namespace lanlador
