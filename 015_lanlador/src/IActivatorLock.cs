/*
 * Wraps a native lock-state object and the native callback that reports lock changes on a
 * connection. IActivatorLockC holds the lanlador.dll entry points and a HandleRef. Its default
 * constructor allocates the native object, and its finalizer frees it. IActivatorLock turns the
 * native uint state into a bool and forwards clear, copy and compare to the native calls.
 * IActivatorCallb adds a lock callback to the connect, disconnect, abort, open, close and respond
 * callbacks that CommCallb provides, and packs them into an IActivatorCallbC table for native
 * code.
 */
using System.Runtime.InteropServices;

namespace lanlador {
	public class IActivatorLockC {
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern System.IntPtr IActivatorLockC_new();
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IActivatorLockC_delete(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IActivatorLockC_clear(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IActivatorLockC_copy(HandleRef self, HandleRef o);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint IActivatorLockC_equal(HandleRef self, HandleRef o);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IActivatorLockC_getState(HandleRef self, ref uint buf);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IActivatorLockC_setState(HandleRef self, uint val);
		/// <summary>
		/// Ties the native pointer to this wrapper, so the wrapper stays reachable while a native
		/// call on the handle is in progress.
		/// </summary>
		internal HandleRef m_hndl;
		protected IActivatorLockC() {m_hndl=new HandleRef(this,IActivatorLockC_new());}
		/// <summary>
		/// Allocates a fresh native object first through this(), then copies only the state value
		/// from p, so the new wrapper never shares or owns p.
		/// </summary>
		protected IActivatorLockC(HandleRef p) : this() {uint u=0; IActivatorLockC_getState(p,ref u); IActivatorLockC_setState(m_hndl,u);}
		~IActivatorLockC() {IActivatorLockC_delete(m_hndl);}
	}

	public class IActivatorLock : IActivatorLockC {
		internal IActivatorLock(HandleRef p) : base(p) {}
		public IActivatorLock() : base() {}
		/// <summary>
		/// The base default constructor runs first and allocates a native object, which copy then
		/// fills from o.
		/// </summary>
		public IActivatorLock(IActivatorLock o) {copy(o);}
		public void clear() {IActivatorLockC_clear(m_hndl);}
		/// <summary>
		/// Native compare, where any nonzero result means equal.
		/// </summary>
		public bool equal(IActivatorLock o) {return IActivatorLockC_equal(m_hndl,o.m_hndl)!=0;}
		public void copy(IActivatorLock o) {IActivatorLockC_copy(m_hndl,o.m_hndl);}
		/// <summary>
		/// Any nonzero native state reads as true.
		/// </summary>
		public bool getState() {uint u=0; IActivatorLockC_getState(m_hndl,ref u); return u!=0;}
		public void setState(bool val) {IActivatorLockC_setState(m_hndl,val ? 1u : 0u);}
	}

	internal class IActivatorCallb : CommCallb<IActivatorCnct> {
		private callb_f m_cbLockC;
		private cbVoid_f<IActivatorCnct> m_cbLockCs;
		protected override short retval(IActivatorCnct cnct) {return cnct.retval();}
		public unsafe IActivatorCallb(cbVoid_f<IActivatorCnct> lck, cbVoid_f<IActivatorCnct> connect, cbVoid_f<IActivatorCnct> disconn, cbVoid_f<IActivatorCnct> abort, cbVoid_f<IActivatorCnct> open, cbVoid_f<IActivatorCnct> close, cbInt16_f<IActivatorCnct> respond) {
			// The native trampoline ignores its context and calls whatever handler m_cbLockCs
			// holds at call time, passing the owning connection. Because it is read at call time,
			// the later assignment from lck still takes effect.
			m_cbLockC = new callb_f((void* ctxt) => {
				m_cbLockCs(m_cnct);
			});
			// A no-op default means a null lck still leaves a callable handler.
			m_cbLockCs = new cbVoid_f<IActivatorCnct>((IActivatorCnct cnct) => {});
			set(connect,disconn,abort,open,close,respond);
			if (lck != null) m_cbLockCs = lck;
		}
		/// <summary>
		/// Each entry wraps a delegate kept in a field of this object, so the delegates stay
		/// referenced for as long as this object does.
		/// </summary>
		public IActivatorCallbC createCallbC() {
			var cb = new IActivatorCallbC();
			cb.m_cbConnect = new Callb(m_cbConnectC);
			cb.m_cbDisconn = new Callb(m_cbDisconnC);
			cb.m_cbAbort = new Callb(m_cbAbortC);
			cb.m_cbOpen = new Callb(m_cbOpenC);
			cb.m_cbClose = new Callb(m_cbCloseC);
			cb.m_cbRespond = new Callb(m_cbRespondC);
			cb.m_cbLock = new Callb(m_cbLockC);
			return cb;
		}
	}
}
