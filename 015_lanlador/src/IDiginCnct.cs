/*
 * Client side of the digital-input interface. IDiginCnct creates a native connection from a
 * callback table built by IDiginCallb. When the native side signals a state change, the state
 * callback reads the current value back through IDiginCnctC_getState. It then hands the connection
 * and that bool to the managed handler. The remaining callbacks come from CommCallb via set.
 */
using System.Runtime.InteropServices;

namespace lanlador {
	internal class IDiginCallb : CommCallb<IDiginCnct> {
		private callb_f m_cbStateC;
		private cbBool_f<IDiginCnct> m_cbStateCs;
		protected override short retval(IDiginCnct cnct) {return cnct.retval();}
		public unsafe IDiginCallb(cbBool_f<IDiginCnct> state, cbVoid_f<IDiginCnct> connect, cbVoid_f<IDiginCnct> disconn, cbVoid_f<IDiginCnct> abort, cbVoid_f<IDiginCnct> open, cbVoid_f<IDiginCnct> close, cbInt16_f<IDiginCnct> respond) {
			// Takes the state by querying the connection at callback time rather than from the
			// native context, which is ignored.
			m_cbStateC = new callb_f((void* ctxt) => {
				m_cbStateCs(m_cnct,m_cnct.getState());
			});
			// A no-op default keeps the trampoline callable when no state handler is given; a
			// non-null state replaces it below.
			m_cbStateCs = new cbBool_f<IDiginCnct>((IDiginCnct cnct, bool val) => {});
			set(connect,disconn,abort,open,close,respond);
			if (state != null) m_cbStateCs = state;
		}
		public IDiginCallbC createCallbC() {
			var cb = new IDiginCallbC();
			cb.m_cbConnect = new Callb(m_cbConnectC);
			cb.m_cbDisconn = new Callb(m_cbDisconnC);
			cb.m_cbAbort = new Callb(m_cbAbortC);
			cb.m_cbOpen = new Callb(m_cbOpenC);
			cb.m_cbClose = new Callb(m_cbCloseC);
			cb.m_cbRespond = new Callb(m_cbRespondC);
			cb.m_cbState = new Callb(m_cbStateC);
			return cb;
		}
	}

	public class IDiginCnctC : CommCnct {
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern System.IntPtr IDiginCnctC_new(ref IDiginCallbC cb);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IDiginCnctC_delete(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint IDiginCnctC_getState(HandleRef self);
	}

	public class IDiginCnct : IDiginCnctC {

		private IDiginCallb m_callb;
		private IDiginCallbC m_callbC;

		public IDiginCnct(cbBool_f<IDiginCnct> state=null, cbVoid_f<IDiginCnct> connect=null, cbVoid_f<IDiginCnct> disconn=null, cbVoid_f<IDiginCnct> abort=null, cbVoid_f<IDiginCnct> open=null, cbVoid_f<IDiginCnct> close=null, cbInt16_f<IDiginCnct> respond=null) {
			m_callb = new IDiginCallb(state,connect,disconn,abort,open,close,respond);
			// Must be set before createCallbC and before native code can fire callbacks, since the
			// trampolines use m_cnct.
			m_callb.m_cnct = this;
			m_callbC = m_callb.createCallbC();
			// m_callbC stays in a field after being passed by ref, which keeps its delegates
			// referenced by this connection.
			m_hndl = new HandleRef(this,IDiginCnctC_new(ref m_callbC));
		}

		~IDiginCnct() {IDiginCnctC_delete(m_hndl);}

		/// <summary>
		/// Any nonzero native value counts as true.
		/// </summary>
		public bool getState() {return IDiginCnctC_getState(m_hndl)!=0;}
	}
}
