/*
 * Adapts native connection callbacks to managed delegates for IAnaoutCnct. The value callback
 * reads the current value from the connection and hands it to the caller's delegate, and
 * createCallbC packs all callbacks into one table for native code.
 */
using System;
using ctxt = System.IntPtr;

namespace lanlador
{
	internal class IAnaoutCallb : CommCallb<IAnaoutCnct>
	{
		private callb_f m_cbValueC;
		private cbDouble_f<IAnaoutCnct> m_cbValueCs;

		protected override short retval(IAnaoutCnct cnct)
		{
			return (cnct).retval();
		}

		public unsafe IAnaoutCallb(cbDouble_f<IAnaoutCnct> value, cbVoid_f<IAnaoutCnct> connect, cbVoid_f<IAnaoutCnct> disconn, cbVoid_f<IAnaoutCnct> abort, cbVoid_f<IAnaoutCnct> open, cbVoid_f<IAnaoutCnct> close, cbInt16_f<IAnaoutCnct> respond)
		{
			m_cbValueC = delegate(void* ctxt)
			{ m_cbValueCs(m_cnct, m_cnct.getValue()); 	};
			// A no-op default: with a null value delegate, the callback still reads getValue but
			// does nothing with the result.
			m_cbValueCs = delegate { };

			set(
				connect,
				disconn,
				abort,
				open,
				close,
				respond
			);

			if(value != null) m_cbValueCs = value;
		}

		public IAnaoutCallbC createCallbC()
		{
			return new IAnaoutCallbC {
				m_cbConnect = new Callb(m_cbConnectC),
				m_cbDisconn = new Callb(m_cbDisconnC),
				m_cbAbort = new Callb(m_cbAbortC),
				m_cbOpen = new Callb(m_cbOpenC),
				m_cbClose = new Callb(m_cbCloseC),
				m_cbRespond = new Callb(m_cbRespondC),
				m_cbValue = new Callb(m_cbValueC)
			};
		}
	}
}
