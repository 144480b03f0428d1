/*
 * Exposes the native resource-notification objects, resource connections and resource services of
 * lanlador.dll to managed code. IResourceNotify carries two Mstr lists, modified and removed,
 * which are copied in and out through temporary Mstr wrappers. IResourceCnct is set up in a fixed
 * order. It builds the IResourceCallb, points it back at the connection and converts it to a
 * delegate struct. That struct goes to the native constructor, and only then is the native notify
 * object fetched. IResourceServc and IResourceAcpt mirror this on the accepting side. Native code
 * calls queryC, watchC or removeC with an argument struct, and these convert it to managed values
 * before invoking the user's handler. The acceptor's query_setres, setNotify and cbNotify take a
 * Cltpctxt like the one each handler receives.
 */
using System;
using System.Runtime.InteropServices;
namespace lanlador {
public class IResourceNotifyC {
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern System.IntPtr
		IResourceNotifyC_new();
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_delete(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_clear(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern uint
		IResourceNotifyC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_getModified(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_setModified(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_getRemoved(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
	protected static extern void
		IResourceNotifyC_setRemoved(HandleRef self, HandleRef buf);
	/**public fields*/
internal HandleRef m_hndl;
	/**constructor*/
protected IResourceNotifyC(HandleRef p): this() {
	/**attributes**/
	Mstr tmpmodified = new Mstr();
	Mstr tmpremoved = new Mstr();
	/**call*/
	IResourceNotifyC_getModified(p, tmpmodified.m_hndl);
	IResourceNotifyC_getRemoved(p, tmpremoved.m_hndl);
	// Both lists are read from p before either is written, each through its own temporary Mstr.
	// The new native object allocated by this() therefore ends up with copies of p's two lists and
	// no link to p.
	IResourceNotifyC_setModified(m_hndl, tmpmodified.m_hndl);
	IResourceNotifyC_setRemoved(m_hndl, tmpremoved.m_hndl);
}
protected IResourceNotifyC() {
	// HandleRef keeps this wrapper reachable for the duration of every native call that uses
	// m_hndl.
	m_hndl = new HandleRef(this, IResourceNotifyC_new());
}
	/**destructor*/
~IResourceNotifyC() {
	// Frees the native object when the wrapper is collected; no other shown member releases it.
	IResourceNotifyC_delete(m_hndl);
}
}//IResourceNotifyC
public class IResourceNotify: IResourceNotifyC {
	/**private and protected methods and fields*/
/**constructor*/
internal IResourceNotify(HandleRef p): base(p) {
}
	/**constructors*/
public IResourceNotify() {
}
public IResourceNotify(IResourceNotify o) {
	// base() has already allocated a separate native object, and copy fills it from o, so the two
	// wrappers never share a handle.
	copy(o);
}
	/**methods*/
public void clear() {
	IResourceNotifyC_clear(m_hndl);
}
public bool equal(IResourceNotify o) {
	// Any nonzero native result counts as equal.
	return IResourceNotifyC_equal(m_hndl, o.m_hndl)!=0;
}
public void copy(IResourceNotify o) {
	IResourceNotifyC_copy(m_hndl, o.m_hndl);
}
public Mstr getModified() {
	// Allocates a new Mstr for the native call to fill. To change the stored list, pass a list to
	// setModified.
	Mstr val = new Mstr();
	IResourceNotifyC_getModified(m_hndl, val.m_hndl);
	return val; 
}
public void setModified(Mstr val) {
	IResourceNotifyC_setModified(m_hndl, val.m_hndl);
}
public Mstr getRemoved() {
	// Works the same way as getModified: each call returns a newly allocated Mstr filled from the
	// removed list.
	Mstr val = new Mstr();
	IResourceNotifyC_getRemoved(m_hndl, val.m_hndl);
	return val; 
}
public void setRemoved(Mstr val) {
	IResourceNotifyC_setRemoved(m_hndl, val.m_hndl);
}
}//IResourceNotify
class IResourceCallb: CommCallb<IResourceCnct> {
	/**public fields*/
/**constructors*/
public unsafe IResourceCallb(cbVoid_f<IResourceCnct> notify, cbVoid_f<IResourceCnct> connect, cbVoid_f<IResourceCnct> disconn, cbVoid_f<IResourceCnct> abort, cbVoid_f<IResourceCnct> open, cbVoid_f<IResourceCnct> close, cbInt16_f<IResourceCnct> respond) {
	// Handed to native code. It ignores its argument and reads m_cnct when fired, so the
	// connection must assign m_cnct before native code can call it.
	m_cbNotifyC = (_) => {
		m_cbNotifyCs(m_cnct);
	};
	// A no-op default so a null notify handler never leads to calling null; a non-null notify
	// replaces it after the base handlers are registered.
	m_cbNotifyCs = (_) => { };
	set(connect, disconn, abort, open, close, respond);
	if (notify!=null) m_cbNotifyCs = notify;
}
/**methods*/
public IResourceCallbC createCallbC() {
	// Each Callb wraps one managed callback for the native table. The returned struct must stay
	// referenced as long as native code may call it, which IResourceCnct does through m_callbC.
	IResourceCallbC cb = new IResourceCallbC();
	cb.m_cbConnect = new Callb(m_cbConnectC);
	cb.m_cbDisconn = new Callb(m_cbDisconnC);
	cb.m_cbAbort = new Callb(m_cbAbortC);
	cb.m_cbOpen = new Callb(m_cbOpenC);
	cb.m_cbClose = new Callb(m_cbCloseC);
	cb.m_cbRespond = new Callb(m_cbRespondC);
	cb.m_cbNotify = new Callb(m_cbNotifyC);
	return cb;
}

/**protected internal fields */
/**private and protected methods and fields*/
	/**virtual functions from parent*/
protected override short retval(IResourceCnct cnct) {
	return cnct.retval();
}
	/**call functions from C/C++*/
	/**private members*/
callb_f m_cbNotifyC;
cbVoid_f<IResourceCnct> m_cbNotifyCs;
	/**private static members*/
}//IResourceCallb
public class IResourceCnctC : CommCnct {
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern System.IntPtr	
	IResourceCnctC_new(ref IResourceCallbC cb);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IResourceCnctC_delete(HandleRef self);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IResourceCnctC_query(HandleRef self, HandleRef rsc, HandleRef qpara);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IResourceCnctC_watch(HandleRef self, HandleRef rlst, HandleRef alst);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern int
	IResourceCnctC_remove(HandleRef self, HandleRef rlst);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IResourceCnctC_query_readres(HandleRef self, HandleRef qres);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern IntPtr
	IResourceCnctC_getNotify(HandleRef self);
/**public constructor*/
/**public fields*/
public IResourceCnctC() {
}
/**internal constructor*/
/**destructor*/
}//IResourceCnctC
public class IResourceCnct: IResourceCnctC {
IResourceCallb	m_callb;
IResourceCallbC	m_callbC; /* must survive for the full runtime! */
/// <summary>
/// Handle to the notify object owned by the native connection, read once in the constructor and
/// only copied from afterwards.
/// </summary>
HandleRef	m_notify;
/**constructors*/
public IResourceCnct(
		cbVoid_f<IResourceCnct> notify=null,
		cbVoid_f<IResourceCnct> connect=null,
		cbVoid_f<IResourceCnct> disconn=null,
		cbVoid_f<IResourceCnct> abort=null,
		cbVoid_f<IResourceCnct> open=null,
		cbVoid_f<IResourceCnct> close=null,
		cbInt16_f<IResourceCnct> respond=null) {
	m_callb = new IResourceCallb(notify, connect, disconn, abort, open, close, respond);
	// Assigned before the delegate struct and the native object exist, so any notify or connection
	// callback fired from IResourceCnctC_new onward reaches this instance.
	m_callb.m_cnct = this;
	m_callbC = m_callb.createCallbC();
	// The struct is passed by reference, and keeping it in a field keeps its delegates alive for
	// the connection's lifetime.
	m_hndl = new HandleRef(this, IResourceCnctC_new(ref m_callbC));
	// Has to follow the assignment of m_hndl, because the notify object is obtained from the
	// native connection.
	m_notify = new HandleRef(this, IResourceCnctC_getNotify(m_hndl));
}
/**destructor*/
~IResourceCnct() {
	IResourceCnctC_delete(m_hndl);
}
/**methods*/
public int query(string rsc, Mrcrd qpara) {
	Str tmprsc = new Str(rsc);
	// The resource name is converted to a native Str, while qpara travels by its existing handle;
	// the native status code is returned unchanged.
	return IResourceCnctC_query(m_hndl, tmprsc.m_hndl, qpara.m_hndl);
}
public int watch(Mstr rlst, Mstr alst) {
	// Both lists are passed by handle, in the order rlst then alst, and the native status code is
	// returned as is.
	return IResourceCnctC_watch(m_hndl, rlst.m_hndl, alst.m_hndl);
}
public int remove(Mstr rlst) {
	return IResourceCnctC_remove(m_hndl, rlst.m_hndl);
}
public void query_readres(ref Mrcrd res) {
	// The native call fills the Mrcrd that res already wraps, and res is never reassigned, so a
	// null res throws before any native call.
	IResourceCnctC_query_readres(m_hndl, res.m_hndl);
}
public IResourceNotify getNotify() {
	// Returns a new IResourceNotify holding copies of the modified and removed lists, so later
	// edits to it do not reach the connection.
	return new IResourceNotify(m_notify);
}

}//IResourceCnct
class IResourceServc: CommServc<IResourceAcpt> {
	/**public fields*/
public unsafe IResourceServc(
		IResourceAcpt.query_f query,
		IResourceAcpt.watch_f watch,
		setMstr_f<IResourceAcpt> remove,
		getBool_f<IResourceAcpt> attachreq,
		callVoid_f<IResourceAcpt> attachackn,
		callVoid_f<IResourceAcpt> detach,
		callVoid_f<IResourceAcpt> abort
		) {
	// Wrapped once and kept in fields so the delegates handed out by createServcC are not
	// collected while native code still holds them.
	m_queryC = new servc_f(queryC);
	m_watchC = new servc_f(watchC);
	m_removeC = new servc_f(removeC);
	m_queryCs = query;
	m_watchCs = watch;
	m_removeCs = remove;
	set(attachreq, attachackn, detach, abort);
}
public IResourceServcC createServcC() {
	IResourceServcC r = new IResourceServcC();
	r.m_attachreq = new Servc(m_attachreqC);
	r.m_attachackn = new Servc(m_attachacknC);
	r.m_detach = new Servc(m_detachC);
	r.m_abort = new Servc(m_abortC);
	r.m_query = new Servc(m_queryC);
	r.m_watch = new Servc(m_watchC);
	r.m_remove = new Servc(m_removeC);
	return r;
}
	/**methods*/
	/**attributes*/

	/**protected internal fields */
	/**private and protected methods and fields*/
	/**virtual functions from parent*/
	/**call functions from C/C++*/
  private unsafe void queryC(void* ctxt, void* args) {
    query_Args* ar = (query_Args*)(args);
		// The native resource string and query record are wrapped as Str and Mrcrd. The handler
		// then gets a managed string, the record wrapper and a Cltpctxt built from cctxt.
		Str tmprsc = new Str(ar->rsc);
		Mrcrd tmpqpara = new Mrcrd(ar->qpara);
    m_queryCs(m_acpt, new Cltpctxt(ar->cctxt), tmprsc.ToString(), tmpqpara);
  }
  private unsafe void watchC(void* ctxt, void* args) {
    watch_Args* ar = (watch_Args*)(args);
		// Both native lists are wrapped as Mstr in the order rlst then alst, which matches the
		// watch_f parameters.
		Mstr tmprlst = new Mstr(ar->rlst);
		Mstr tmpalst = new Mstr(ar->alst);
    m_watchCs(m_acpt, new Cltpctxt(ar->cctxt), tmprlst, tmpalst);
  }
  private unsafe void removeC(void* ctxt, void* args) {
    setMstrArgs* ar = (setMstrArgs*)(args);
		// The single native list from setMstrArgs is wrapped as an Mstr before the remove handler
		// runs.
		Mstr tmpvalue = new Mstr(ar->value);
    m_removeCs(m_acpt, new Cltpctxt(ar->cctxt), tmpvalue);
  }
	/**private members*/
servc_f m_queryC;
servc_f m_watchC;
servc_f m_removeC;
IResourceAcpt.query_f m_queryCs;
IResourceAcpt.watch_f m_watchCs;
setMstr_f<IResourceAcpt> m_removeCs;
	/**private static members*/
}//IResourceServc
public class IResourceAcptC : CommAcpt {
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern System.IntPtr	
	IResourceAcptC_new(ref IResourceServcC sv, HandleRef que);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IResourceAcptC_delete(HandleRef self);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern uint
	IResourceAcptC_cbNotify(HandleRef self, IntPtr cctxt);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IResourceAcptC_query_setres(HandleRef self, IntPtr cctxt, HandleRef qres);
[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
protected static extern void
	IResourceAcptC_setNotify(HandleRef self, HandleRef res, IntPtr cctxt);
/**public constructor*/
/**public fields*/
public IResourceAcptC() {
}
/**internal constructor*/
/**destructor*/
}//IResourceAcptC
public class IResourceAcpt: IResourceAcptC {
/// <summary>
/// Handler shapes for query and watch: each receives the acceptor, the client context built from
/// the native arguments, and the unpacked values.
/// </summary>
public delegate void query_f(IResourceAcpt acpt, Cltpctxt cctxt, string rsc, Mrcrd qpara);
public delegate void watch_f(IResourceAcpt acpt, Cltpctxt cctxt, Mstr rlst, Mstr alst);

IResourceServc	m_servc;
IResourceServcC	m_servcC; /* must survive for the full runtime! */
public IResourceAcpt(Commque que, 
		IResourceAcpt.query_f query,
		IResourceAcpt.watch_f watch,
		setMstr_f<IResourceAcpt> remove,
		getBool_f<IResourceAcpt> attachreq=null,
		callVoid_f<IResourceAcpt> attachackn=null,
		callVoid_f<IResourceAcpt> detach=null,
		callVoid_f<IResourceAcpt> abort=null
		) {
	m_servc = new IResourceServc(query, watch, remove, attachreq, attachackn, detach, abort);
	// Set before the delegate struct is built and the native acceptor is created, so the dispatch
	// methods find this acceptor when native code calls them.
	m_servc.m_acpt = this;
	m_servcC = m_servc.createServcC();
	// que must be non-null, since its m_hndl is read here. m_servcC stays a field so its delegates
	// outlive the native acceptor's use of them.
	m_hndl = new HandleRef(this, IResourceAcptC_new(ref m_servcC, que.m_hndl));
}
	/**destructor*/
~IResourceAcpt() {
	IResourceAcptC_delete(m_hndl);
}
	/**methods*/
public void cbNotify(Cltpctxt cctxt) {
	// The cctxt is converted explicitly to an IntPtr, and the uint returned by the native call is
	// discarded.
	IResourceAcptC_cbNotify(m_hndl, (IntPtr)cctxt);
}
public void query_setres(Cltpctxt cctxt, Mrcrd res) {
	// Sends the result record for the given client context; res is passed by its handle.
	IResourceAcptC_query_setres(m_hndl, (IntPtr)cctxt, res.m_hndl);
}
public void setNotify(IResourceNotify res, Cltpctxt cctxt) {
	// Unlike query_setres, the record comes before the context here, matching the native
	// signature's argument order.
	IResourceAcptC_setNotify(m_hndl, res.m_hndl, (IntPtr)cctxt);
}

}//IResourceAcpt
} // namespace lanlador
