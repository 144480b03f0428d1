/*
 * Binds a managed acceptor to a native one in lanlador.dll. IAnaoutAcptC declares the native entry
 * points. IAnaoutAcpt builds an IAnaoutServc from the caller's delegates and turns it into a table
 * for native code. It then creates the native object with a queue handle and deletes it when
 * finalized.
 */
using System;
using System.Runtime.InteropServices;
using ctxt = System.IntPtr;

namespace lanlador
{
	public class IAnaoutAcptC : CommAcpt
	{
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static nint IAnaoutAcptC_new(ref IAnaoutServcC sv, HandleRef que);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void IAnaoutAcptC_delete(HandleRef self);

		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint IAnaoutAcptC_cbValue(HandleRef self, nint/*ctxt*/ cctxt);
	}

	public class IAnaoutAcpt : IAnaoutAcptC
	{
		private IAnaoutServc m_servc;
		private IAnaoutServcC m_servcC;

		public IAnaoutAcpt(Commque que, getDouble_f<IAnaoutAcpt> getValue, setDouble_f<IAnaoutAcpt> setValue, getBool_f<IAnaoutAcpt> attachreq=null, callVoid_f<IAnaoutAcpt> attachackn=null, callVoid_f<IAnaoutAcpt> detach=null, callVoid_f<IAnaoutAcpt> abort=null)
		{
			m_servc = new IAnaoutServc(getValue, setValue, attachreq, attachackn, detach, abort);
			// Set before the table and native object exist, since each trampoline passes m_acpt to
			// the caller's delegate.
			m_servc.m_acpt = this;
			m_servcC = m_servc.createServcC();
			m_hndl = new HandleRef(this, IAnaoutAcptC_new(ref(m_servcC), que.m_hndl));
		}

		~IAnaoutAcpt()
		{
			IAnaoutAcptC_delete(m_hndl);
		}

		public void cbValue()
		{
			IAnaoutAcptC_cbValue(m_hndl, NULL);
		}
	}
}
