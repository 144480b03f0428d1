/*
 * Client side of the sheet interface. ISheetCnct builds its callback table, creates the native
 * connection and fetches six native sub-handles once. It then forwards requests, reads of response
 * data and accessor calls to the native object, which it deletes in its finalizer.
 */
using System;
using System.Runtime.InteropServices;
using ctxt = System.IntPtr;

namespace lanlador
{
	public class ISheetCnct : ISheetCnctC
	{
		private ISheetCallb m_callb;
		private ISheetCallbC m_callbC;

		/// <summary>
		/// Sub-handles fetched from the native connection after creation; each HandleRef names this
		/// wrapper as its owner.
		/// </summary>
		private HandleRef m_lock;
		private HandleRef m_list;
		private HandleRef m_state;
		private HandleRef m_value;
		private HandleRef m_size;
		private HandleRef m_shift;

		public ISheetCnct(cbVoid_f<ISheetCnct> lck=null, cbVoid_f<ISheetCnct> list=null, cbVoid_f<ISheetCnct> state=null, cbVoid_f<ISheetCnct> value=null, cbVoid_f<ISheetCnct> size=null, cbVoid_f<ISheetCnct> shift=null, cbVoid_f<ISheetCnct> connect=null, cbVoid_f<ISheetCnct> disconn=null, cbVoid_f<ISheetCnct> abort=null, cbVoid_f<ISheetCnct> open=null, cbVoid_f<ISheetCnct> close=null, cbInt16_f<ISheetCnct> respond=null)
		{
			m_callb = new ISheetCallb(lck, list, state, value, size, shift, connect, disconn, abort, open, close, respond);
			m_callb.m_cnct = this;
			m_callbC = m_callb.createCallbC();
			m_hndl = new HandleRef(this, ISheetCnctC_new(ref(m_callbC)));
			// These reads need m_hndl, so they must follow native creation.
			m_lock = new HandleRef(this, ISheetCnctC_getLock(m_hndl));
			m_list = new HandleRef(this, ISheetCnctC_getList(m_hndl));
			m_state = new HandleRef(this, ISheetCnctC_getState(m_hndl));
			m_value = new HandleRef(this, ISheetCnctC_getValue(m_hndl));
			m_size = new HandleRef(this, ISheetCnctC_getSize(m_hndl));
			m_shift = new HandleRef(this, ISheetCnctC_getShift(m_hndl));
		}

		~ISheetCnct()
		{
			ISheetCnctC_delete(m_hndl);
		}

		public Mstrpair getValuedef()
		{
			return new Mstrpair(ISheetCnctC_getValuedef(m_hndl));
		}

		/// <summary>
		/// Requests return the native int status unchanged.
		/// </summary>
		public int join(ulong sctxt)
		{
			return ISheetCnctC_join(m_hndl, sctxt);
		}

		public int leave()
		{
			return ISheetCnctC_leave(m_hndl);
		}

		public int release()
		{
			return ISheetCnctC_release(m_hndl);
		}

		public int suppress()
		{
			return ISheetCnctC_suppress(m_hndl);
		}

		public int select(string itm)
		{
			// The string is wrapped in a Str, and only its handle crosses to native code.
			Str itmSrrc = new Str(itm);
			return ISheetCnctC_select(m_hndl, itmSrrc.m_hndl);
		}

		public int selectall(bool mode)
		{
			// mode is sent as 1 or 0.
			return ISheetCnctC_selectall(m_hndl, (uint)(mode?1:0));
		}

		public int update_value(Mrcrd data)
		{
			return ISheetCnctC_update_value(m_hndl, data.m_hndl);
		}

		public int query_state(Mstr items, Rcrddscr fields)
		{
			return ISheetCnctC_query_state(m_hndl, items.m_hndl, fields.m_hndl);
		}

		public int query_value(Mstr items, string tbl, Rcrddscr fields)
		{
			Str tblSrrc = new Str(tbl);
			return ISheetCnctC_query_value(m_hndl, items.m_hndl, tblSrrc.m_hndl, fields.m_hndl);
		}

		/// <summary>
		/// Native code writes a uint, and any nonzero value becomes true; for example, 2 reads as
		/// true.
		/// </summary>
		public void join_readres(ref bool lck)
		{
			uint _lck = 0;
			ISheetCnctC_join_readres(m_hndl, ref(_lck));
			lck = (_lck!=0);
		}

		public void release_readres(ref Mstr itemlist, ref Dpnt size, ref double shift, ref double cylw)
		{
			// itemlist and size are filled through their handles, while shift and cylw are written
			// back by ref.
			ISheetCnctC_release_readres(m_hndl, itemlist.m_hndl, size.m_hndl, ref(shift), ref(cylw));
		}

		public ISheetLock getLock()
		{
			// Each call makes a new ISheetLock over the same stored handle, so no native lookup
			// happens here.
			return new ISheetLock(m_lock);
		}

		public ISheetList getList()
		{
			return new ISheetList(m_list);
		}

		public ISheetState getState()
		{
			return new ISheetState(m_state);
		}

		public ISheetValue getValue()
		{
			return new ISheetValue(m_value);
		}

		public ISheetSize getSize()
		{
			return new ISheetSize(m_size);
		}

		public ISheetShift getShift()
		{
			return new ISheetShift(m_shift);
		}
	}
}
