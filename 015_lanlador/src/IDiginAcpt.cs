/*
 * Serves a digital-input state to clients on the native side. IDiginServc receives the native
 * getState request, calls the managed getState handler and writes 1 or 0 back through the
 * request's return pointer. IDiginAcpt builds that service table, together with the attach, detach
 * and abort handlers from CommServc. It registers the table and a Commque with the native
 * acceptor. cbState asks the native acceptor to issue a state callback.
 */
using System.Runtime.InteropServices;

namespace lanlador {
	internal class IDiginServc : CommServc<IDiginAcpt> {
		private servc_f m_getStateC;
		private getBool_f<IDiginAcpt> m_getStateCs;
		/// <summary>
		/// args points at a native getBoolArgs block. Its cctxt is wrapped so the handler can tell
		/// which client asked, and its ret pointer receives the answer.
		/// </summary>
		private unsafe void getStateC(void* ctxt, void* args) {
			getBoolArgs* a=(getBoolArgs*)args;
			// Maps the managed bool to the native convention: true gives 1 and false gives 0.
			uint u = m_getStateCs(m_acpt,new Cltpctxt((*a).cctxt)) ? 1u : 0u;
			*(*a).ret = u ;
		}

		public unsafe IDiginServc(getBool_f<IDiginAcpt> getState, getBool_f<IDiginAcpt> attachreq, callVoid_f<IDiginAcpt> attachackn, callVoid_f<IDiginAcpt> detach, callVoid_f<IDiginAcpt> abort) {
			// The bound delegate is kept in a field so it stays referenced as long as this service
			// object does.
			m_getStateC = new servc_f(getStateC);
			m_getStateCs = getState;
			set(attachreq,attachackn,detach,abort);
		}
		public IDiginServcC createServcC() {
			var sv = new IDiginServcC();
			sv.m_attachreq = new Servc(m_attachreqC);
			sv.m_attachackn = new Servc(m_attachacknC);
			sv.m_detach = new Servc(m_detachC);
			sv.m_abort = new Servc(m_abortC);
			sv.m_getState = new Servc(m_getStateC);
			return sv;
		}
	}

	public class IDiginAcptC : CommAcpt {
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern System.IntPtr IDiginAcptC_new(ref IDiginServcC sv, HandleRef que);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern void IDiginAcptC_delete(HandleRef self);
		[DllImport("lanlador.dll",CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected static extern uint IDiginAcptC_cbState(HandleRef self, System.IntPtr cctxt);
	}

	public class IDiginAcpt : IDiginAcptC {

		private IDiginServc m_servc;
		private IDiginServcC m_servcC;

		public IDiginAcpt(Commque que, getBool_f<IDiginAcpt> getState, getBool_f<IDiginAcpt> attachreq=null, callVoid_f<IDiginAcpt> attachackn=null, callVoid_f<IDiginAcpt> detach=null, callVoid_f<IDiginAcpt> abort=null) {
			m_servc = new IDiginServc(getState,attachreq,attachackn,detach,abort);
			// Must come before any native request arrives, because getStateC passes m_acpt to the
			// handler.
			m_servc.m_acpt = this;
			// The table is stored in a field and then passed by ref, so the delegates it holds
			// remain referenced by this acceptor.
			m_servcC = m_servc.createServcC();
			m_hndl = new HandleRef(this,IDiginAcptC_new(ref m_servcC,que.m_hndl));
		}

		~IDiginAcpt() {IDiginAcptC_delete(m_hndl);}

		/// <summary>
		/// Passes NULL as the client context.
		/// </summary>
		public void cbState() {IDiginAcptC_cbState(m_hndl,NULL);}
	}
}
