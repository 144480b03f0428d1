/*
 * Turns native service requests into calls on the caller's get and set delegates for an
 * IAnaoutAcpt. Each request arrives with an argument block, which the trampolines cast, unpack and
 * answer.
 */
using System;
using ctxt = System.IntPtr;

namespace lanlador
{
	internal class IAnaoutServc : CommServc<IAnaoutAcpt>
	{
		/// <summary>
		/// Held in fields so these delegates stay reachable for as long as native code may call
		/// them through the table.
		/// </summary>
		private servc_f m_getValueC;
		private servc_f m_setValueC;

		private getDouble_f<IAnaoutAcpt> m_getValueCs;
		private setDouble_f<IAnaoutAcpt> m_setValueCs;

		private unsafe void getValueC(void* ctxt, void* args)
		{
			getDoubleArgs *_args = (getDoubleArgs*)(args);
			// The result is written back through the block's ret pointer rather than returned.
			double _ret = m_getValueCs(m_acpt, new Cltpctxt((*_args).cctxt));
			*(*_args).ret = _ret;
		}

		private unsafe void setValueC(void* ctxt, void* args)
		{
			setDoubleArgs* _args = (setDoubleArgs*)(args);
			m_setValueCs(m_acpt, new Cltpctxt((*_args).cctxt), (*_args).value);
		}

		public unsafe IAnaoutServc(getDouble_f<IAnaoutAcpt> getValue, setDouble_f<IAnaoutAcpt> setValue, getBool_f<IAnaoutAcpt> attachreq, callVoid_f<IAnaoutAcpt> attachackn, callVoid_f<IAnaoutAcpt> detach, callVoid_f<IAnaoutAcpt> abort)
		{
			m_getValueC = new servc_f(getValueC);
			m_setValueC = new servc_f(setValueC);

			m_getValueCs = getValue;
			m_setValueCs = setValue;

			set(
				attachreq,
				attachackn,
				detach,
				abort);
		}

		public IAnaoutServcC createServcC()
		{
			return new IAnaoutServcC{
				m_attachreq = new Servc(m_attachreqC),
				m_attachackn = new Servc(m_attachacknC),
				m_detach = new Servc(m_detachC),
				m_abort = new Servc(m_abortC),
				m_getValue = new Servc(m_getValueC),
				m_setValue = new Servc(m_setValueC),
			};
		}
	}
}
