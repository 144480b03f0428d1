/*
 * Binds a native string-valued connection, and the acceptor that serves it, to managed delegates.
 * On the client side, IStrinCnct builds an IStrinCallb from user delegates and sets its back
 * reference. It then turns that into an IStrinCallbC table of Callb wrappers and hands the table
 * to the native constructor. On the server side, IStrinAcpt does the same with IStrinServc and
 * IStrinServcC, and native calls to getValueC obtain the string and copy it into the native reply.
 * Both wrappers delete their native objects in finalizers.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {
/// <summary>
/// Holds the client-side delegates for one IStrinCnct; keeping them in fields keeps them reachable
/// for as long as this object is, while native code holds the Callb wrappers built from them.
/// </summary>
internal class IStrinCallb : CommCallb<IStrinCnct> {
	/// <summary>
	/// Native-facing entry for the value callback; it ignores ctxt and works only through m_cnct.
	/// </summary>
	callb_f m_cbValueC;
	/// <summary>
	/// User handler that receives the connection and the value just read from it.
	/// </summary>
	cbString_f<IStrinCnct> m_cbValueCs;

	static cbString_f<IStrinCnct> bs;
	/// <summary>
	/// The respond result is taken from the connection's own retval.
	/// </summary>
	protected override Int16 retval (IStrinCnct cnct) { return cnct.retval(); }
	public unsafe IStrinCallb (
		[MarshalAs(UnmanagedType.FunctionPtr)] cbString_f<IStrinCnct> value,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> connect,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> disconn,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> abort,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> open,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> close,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbInt16_f<IStrinCnct> respond
	) {
		// Each native value callback first reads the value through getValue and then passes it on,
		// so the handler gets a managed string; m_cnct must be set before the first call.
		m_cbValueC = (void *ctxt) => {
			m_cbValueCs(m_cnct, m_cnct.getValue());
		};
		// Defaults to a no-op so that a null value argument still leaves a callable handler.
		m_cbValueCs = ( (IStrinCnct cnct, String val) => {} );
		set(connect, disconn, abort, open, close, respond);
		if (value is not null) m_cbValueCs = value;
	} // IStrinCallb
	/// <summary>
	/// Wraps each stored delegate in a Callb, giving the table that IStrinCnctC_new receives by
	/// ref.
	/// </summary>
	public IStrinCallbC createCallbC () {
		return new IStrinCallbC() {
			m_cbConnect = new Callb(m_cbConnectC),
			m_cbDisconn = new Callb(m_cbDisconnC),
			m_cbAbort = new Callb(m_cbAbortC),
			m_cbOpen = new Callb(m_cbOpenC),
			m_cbClose = new Callb(m_cbCloseC),
			m_cbRespond = new Callb(m_cbRespondC),
			m_cbValue = new Callb(m_cbValueC)
		};
	} // createCallbC
} // IStrinCallb

public class IStrinCnctC : CommCnct {
	[DllImport("lanlador", CallingConvention = CallingConvention.Cdecl)]
	protected static extern nint IStrinCnctC_new (ref IStrinCallbC cb);
	[DllImport("lanlador", CallingConvention = CallingConvention.Cdecl)]
	protected static extern void IStrinCnctC_delete (HandleRef self);
	[DllImport("lanlador", CallingConvention = CallingConvention.Cdecl)]
	protected static extern nint IStrinCnctC_getValue (HandleRef self);
	public IStrinCnctC () {}
} // IStrinCnctC

public class IStrinCnct : IStrinCnctC {
	IStrinCallb          m_callb;
	IStrinCallbC         m_callbC;
	public IStrinCnct (
		[MarshalAs(UnmanagedType.FunctionPtr)] cbString_f<IStrinCnct> value=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> connect=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> disconn=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> abort=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> open=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbVoid_f<IStrinCnct> close=null,
		[MarshalAs(UnmanagedType.FunctionPtr)] cbInt16_f<IStrinCnct> respond=null
	) {
		m_callb  = new IStrinCallb(value, connect, disconn, abort, open, close, respond);
		// The back reference is set before createCallbC and the native constructor run, since the
		// value callback reaches the connection through m_cnct.
		m_callb.m_cnct = this;
		m_callbC = m_callb.createCallbC();
		// m_callb and m_callbC stay in fields for the wrapper's lifetime, keeping the table and
		// its delegates alive while the native object exists.
		m_hndl = new HandleRef(this, IStrinCnctC_new(ref m_callbC));
	} // IStrinCnct
	/// <summary>
	/// Releases the native object when the wrapper is finalized.
	/// </summary>
	~IStrinCnct () { IStrinCnctC_delete(m_hndl); }
	public String getValue () {
		// Wraps the returned native pointer in a Str and converts it to a managed string.
		var s = new Str(IStrinCnctC_getValue(m_hndl));
		return s.ToString();
	} // getValue
} // IStrinCnct

internal class IStrinServc : CommServc<IStrinAcpt> {
	servc_f m_getValueC;

	getString_f<IStrinAcpt>     m_getValueCs;

	/// <summary>
	/// Called from native code with args pointing at a getStringArgs block; ctxt is unused, cctxt
	/// is wrapped as a Cltpctxt for the handler, and ret receives the reply.
	/// </summary>
	unsafe void getValueC (void *ctxt, void *args) {
		getStringArgs *a = (getStringArgs*)args;
		var val = m_getValueCs(m_acpt, new Cltpctxt(a->cctxt));
		var p = new Str(val);
		// The handler's string is copied into the native reply slot through Str.save.
		p.save(a->ret);
	} // getValueC
	public unsafe IStrinServc (
		[MarshalAs(UnmanagedType.FunctionPtr)] getString_f<IStrinAcpt> getValue,
		[MarshalAs(UnmanagedType.FunctionPtr)] getBool_f<IStrinAcpt> attachreq,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> attachackn,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> detach,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> abort
	) {
		// Kept in a field so the delegate stays reachable after createServcC wraps it.
		m_getValueC = new servc_f(getValueC);
		m_getValueCs = getValue;
		set(attachreq, attachackn, detach, abort);
	} // IStrinServc
	public IStrinServcC createServcC () {
		return new IStrinServcC() {
			m_attachreq = new Servc(m_attachreqC),
			m_attachackn = new Servc(m_attachacknC),
			m_detach = new Servc(m_detachC),
			m_abort = new Servc(m_abortC),
			m_getValue = new Servc(m_getValueC)
		};
	} // createServcC
} // IStrinServc

public class IStrinAcptC : CommAcpt {
	[DllImport("lanlador", CallingConvention=CallingConvention.Cdecl)]
	protected static extern nint IStrinAcptC_new (ref IStrinServcC sv, HandleRef que);
	[DllImport("lanlador", CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IStrinAcptC_delete (HandleRef self);
	[DllImport("lanlador", CallingConvention=CallingConvention.Cdecl)]
	protected static extern uint IStrinAcptC_cbValue (HandleRef self, nint cctxt);
	public IStrinAcptC () {}
} // IStrinAcptC

public class IStrinAcpt : IStrinAcptC {
	IStrinServc          m_servc;
	IStrinServcC         m_servcC;
	/// <summary>
	/// getValue is the only handler without a default; the others may be null.
	/// </summary>
	public IStrinAcpt (Commque que,
		[MarshalAs(UnmanagedType.FunctionPtr)] getString_f<IStrinAcpt> getValue,
		[MarshalAs(UnmanagedType.FunctionPtr)] getBool_f<IStrinAcpt> attachreq = null,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> attachackn = null,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> detach = null,
		[MarshalAs(UnmanagedType.FunctionPtr)] callVoid_f<IStrinAcpt> abort = null
	) {
		m_servc = new IStrinServc(getValue, attachreq, attachackn, detach, abort);
		m_servc.m_acpt = this;
		m_servcC = m_servc.createServcC();
		// Registers the service table with a new native acceptor on queue que, after the back
		// reference has been set.
		m_hndl = new HandleRef(this, IStrinAcptC_new(ref m_servcC, que.m_hndl));
	} // IStrinAcpt
	~IStrinAcpt () { IStrinAcptC_delete(m_hndl); }
	public void cbValue () {
		// Passes CommAcpt.NULL as the client context and discards the native uint result.
		IStrinAcptC_cbValue(m_hndl, CommAcpt.NULL);
	} // cbValue
} // IStrinAcpt

} // namespace lanlador
