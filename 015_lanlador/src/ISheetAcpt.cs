/*
 * Binds a managed sheet acceptor to a native one in lanlador.dll. ISheetAcptC declares the native
 * entry points, and ISheetAcpt builds an ISheetServc from the caller's delegates and hands its
 * table to native code with a queue. ISheetAcpt then forwards three kinds of calls keyed by a
 * client context: cb* calls, *_setres calls that answer a pending request, and set* calls that
 * pass a resource handle. The native object is deleted when the wrapper is finalized.
 */
using System;
using System.Runtime.InteropServices;
using ctxt = System.IntPtr;

namespace lanlador
{
	public class ISheetAcptC : CommAcpt
	{
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static nint ISheetAcptC_new(ref ISheetServcC sv, HandleRef que);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_delete(HandleRef self);

		/// <summary>
		/// The cb* imports return a uint, which the managed wrappers discard.
		/// </summary>
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbLock(HandleRef self, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbList(HandleRef self, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbState(HandleRef self, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbValue(HandleRef self, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbSize(HandleRef self, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static uint ISheetAcptC_cbShift(HandleRef self, nint/*ctxt*/ cctxt);

		/// <summary>
		/// Booleans cross as a uint: 1 for true and 0 for false.
		/// </summary>
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_join_setres(HandleRef self, nint/*ctxt*/ cctxt, uint/*bool*/ res);
		/// <summary>
		/// Takes the handles of the managed Mstr and Dpnt objects, plus two doubles by value.
		/// </summary>
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_release_setres(HandleRef self, nint/*ctxt*/ cctxt, HandleRef itemlist, HandleRef size, double shift, double cylw);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_query_state_setres(HandleRef self, nint/*ctxt*/ cctxt, HandleRef qryres);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_query_value_setres(HandleRef self, nint/*ctxt*/ cctxt, HandleRef qryres);

		/// <summary>
		/// Here the resource handle comes before the client context, the reverse of the order in
		/// the *_setres imports.
		/// </summary>
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setLock(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setList(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setState(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setValue(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setSize(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
		[DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
		protected extern static void ISheetAcptC_setShift(HandleRef self, HandleRef res, nint/*ctxt*/ cctxt);
	}

	public class ISheetAcpt : ISheetAcptC
	{
		/// <summary>
		/// Holds the service so that its delegates, and with them the table entries, live as long
		/// as this acceptor.
		/// </summary>
		private ISheetServc m_servc;
		private ISheetServcC m_servcC;

		/// <summary>
		/// Delegate types for state and value queries: the requested items and a field description
		/// arrive as wrappers over native pointers.
		/// </summary>
		public delegate void query_state_f(ISheetAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields);
		public delegate void query_value_f(ISheetAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields);

		/// <summary>
		/// Only the last four delegates are optional. The trampolines invoke the others directly,
		/// so those must be supplied.
		/// </summary>
		public ISheetAcpt(Commque que, getMstrpair_f<ISheetAcpt> getValuedef, setUint64_f<ISheetAcpt> join, callVoid_f<ISheetAcpt> leave, callVoid_f<ISheetAcpt> release, callVoid_f<ISheetAcpt> suppress, setString_f<ISheetAcpt> select, setBool_f<ISheetAcpt> selectall, setMrcrd_f<ISheetAcpt> update_value, query_state_f query_state, query_value_f query_value, getBool_f<ISheetAcpt> attachreq=null, callVoid_f<ISheetAcpt> attachackn=null, callVoid_f<ISheetAcpt> detach=null, callVoid_f<ISheetAcpt> abort=null)
		{
			m_servc = new ISheetServc(getValuedef, join, leave, release, suppress, select, selectall, update_value, query_state, query_value, attachreq, attachackn, detach, abort);
			// Set before the table and native object exist, since every trampoline passes m_acpt
			// to the caller's delegate.
			m_servc.m_acpt = this;
			m_servcC = m_servc.createServcC();
			// HandleRef keeps this wrapper alive for the duration of any native call that receives
			// m_hndl.
			m_hndl = new HandleRef(this, ISheetAcptC_new(ref(m_servcC), que.m_hndl));
		}

		~ISheetAcpt()
		{
			// Runs on the finalizer thread, so the native object is released only after the
			// wrapper becomes unreachable.
			ISheetAcptC_delete(m_hndl);
		}

		/// <summary>
		/// Forwards the client context as a native-sized integer and drops the uint result.
		/// </summary>
		public void cbLock(Cltpctxt cctxt)
		{
			ISheetAcptC_cbLock(m_hndl, (nint)(cctxt));
		}

		public void cbList(Cltpctxt cctxt)
		{
			ISheetAcptC_cbList(m_hndl, (nint)(cctxt));
		}

		public void cbState(Cltpctxt cctxt)
		{
			ISheetAcptC_cbState(m_hndl, (nint)(cctxt));
		}

		public void cbValue(Cltpctxt cctxt)
		{
			ISheetAcptC_cbValue(m_hndl, (nint)(cctxt));
		}

		public void cbSize(Cltpctxt cctxt)
		{
			ISheetAcptC_cbSize(m_hndl, (nint)(cctxt));
		}

		public void cbShift(Cltpctxt cctxt)
		{
			ISheetAcptC_cbShift(m_hndl, (nint)(cctxt));
		}

		public void join_setres(Cltpctxt cctxt, bool res)
		{
			// Example: res true sends 1, and false sends 0.
			ISheetAcptC_join_setres(m_hndl, (nint)(cctxt), (uint)((res)?1:0));
		}

		public void release_setres(Cltpctxt cctxt, Mstr itemlist, Dpnt size, double shift, double cylw)
		{
			// Only the handles are passed, so the Mstr and Dpnt wrappers must stay valid for the
			// duration of the call.
			ISheetAcptC_release_setres(m_hndl, (nint)(cctxt), itemlist.m_hndl, size.m_hndl, shift, cylw);
		}

		public void query_state_setres(Cltpctxt cctxt, Mrcrd res)
		{
			// Answers a state query for the client identified by cctxt with a native record.
			ISheetAcptC_query_state_setres(m_hndl, (nint)(cctxt), res.m_hndl);
		}

		public void query_value_setres(Cltpctxt cctxt, Mrcrd res)
		{
			ISheetAcptC_query_value_setres(m_hndl, (nint)(cctxt), res.m_hndl);
		}

		public void setLock(ISheetLock res, Cltpctxt cctxt)
		{
			// Passes the lock resource's handle together with the client context.
			ISheetAcptC_setLock(m_hndl, res.m_hndl, (nint)(cctxt));
		}

		public void setList(ISheetList res, Cltpctxt cctxt)
		{
			ISheetAcptC_setList(m_hndl, res.m_hndl, (nint)(cctxt));
		}

		public void setState(ISheetState res, Cltpctxt cctxt)
		{
			ISheetAcptC_setState(m_hndl, res.m_hndl, (nint)(cctxt));
		}

		public void setValue(ISheetValue res, Cltpctxt cctxt)
		{
			ISheetAcptC_setValue(m_hndl, res.m_hndl, (nint)(cctxt));
		}

		public void setSize(ISheetSize res, Cltpctxt cctxt)
		{
			ISheetAcptC_setSize(m_hndl, res.m_hndl, (nint)(cctxt));
		}

		public void setShift(ISheetShift res, Cltpctxt cctxt)
		{
			ISheetAcptC_setShift(m_hndl, res.m_hndl, (nint)(cctxt));
		}
	}
}
