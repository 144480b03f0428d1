/*
 * Declares the native connection entry points and wraps them in IAnaoutCnct. IAnaoutCnct builds
 * its callback table, creates the native connection from it, forwards value reads and writes, and
 * deletes the native object in its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using ctxt = System.IntPtr;

namespace lanlador
{
	public class IAnaoutCnctC : CommCnct
	{
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static nint IAnaoutCnctC_new(ref IAnaoutCallbC cb);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void IAnaoutCnctC_delete(HandleRef self);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static double IAnaoutCnctC_getValue(HandleRef self);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static int IAnaoutCnctC_setValue(HandleRef self, double val);
	}

	public class IAnaoutCnct : IAnaoutCnctC
	{
		private IAnaoutCallb m_callb;
		private IAnaoutCallbC m_callbC;

		public IAnaoutCnct(cbDouble_f<IAnaoutCnct> value=null, cbVoid_f<IAnaoutCnct> connect=null, cbVoid_f<IAnaoutCnct> disconn=null, cbVoid_f<IAnaoutCnct> abort=null, cbVoid_f<IAnaoutCnct> open=null, cbVoid_f<IAnaoutCnct> close=null, cbInt16_f<IAnaoutCnct> respond=null)
		{
			m_callb = new IAnaoutCallb(value, connect, disconn, abort, open, close, respond);
			// Must come before createCallbC and native creation, since the value callback reads
			// through m_cnct.
			m_callb.m_cnct = this;
			m_callbC = m_callb.createCallbC();
			// HandleRef ties the native pointer to this wrapper, so the wrapper stays alive while
			// a native call that uses it runs.
			m_hndl = new HandleRef(this, IAnaoutCnctC_new(ref(m_callbC)));
		}

		~IAnaoutCnct()
		{
			IAnaoutCnctC_delete(m_hndl);
		}

		public double getValue()
		{
			return IAnaoutCnctC_getValue(m_hndl);
		}

		/// <summary>
		/// The native int status is returned as is.
		/// </summary>
		public int setValue(double val)
		{
			return IAnaoutCnctC_setValue(m_hndl, val);
		}
	}
}
