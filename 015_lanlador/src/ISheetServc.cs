/*
 * Turns native sheet service requests into calls on the delegates given to ISheetAcpt. Each
 * request arrives as a context and an argument block. The matching trampoline casts the block to
 * its layout, wraps native pointers in managed objects, and invokes the stored delegate with
 * m_acpt and a Cltpctxt. createServcC gathers these trampolines and the base class's attach
 * entries into the table that native code calls.
 */
using System;
using ctxt = System.IntPtr;

namespace lanlador
{
	internal class ISheetServc : CommServc<ISheetAcpt>
	{
		/// <summary>
		/// Trampoline delegates are kept in fields so they stay reachable while native code may
		/// call them through the table.
		/// </summary>
		private servc_f m_getValuedefC;
		private servc_f m_joinC;
		private servc_f m_leaveC;
		private servc_f m_releaseC;
		private servc_f m_suppressC;
		private servc_f m_selectC;
		private servc_f m_selectallC;
		private servc_f m_update_valueC;
		private servc_f m_query_stateC;
		private servc_f m_query_valueC;

		/// <summary>
		/// The caller's delegates, stored as given; each trampoline invokes its own directly.
		/// </summary>
		private getMstrpair_f<ISheetAcpt> m_getValuedefCs;
		private setUint64_f<ISheetAcpt> m_joinCs;
		private callVoid_f<ISheetAcpt> m_leaveCs;
		private callVoid_f<ISheetAcpt> m_releaseCs;
		private callVoid_f<ISheetAcpt> m_suppressCs;
		private setString_f<ISheetAcpt> m_selectCs;
		private setBool_f<ISheetAcpt> m_selectallCs;
		private setMrcrd_f<ISheetAcpt> m_update_valueCs;
		private ISheetAcpt.query_state_f m_query_stateCs;
		private ISheetAcpt.query_value_f m_query_valueCs;

		/// <summary>
		/// Layout of the native argument block for a state query: three pointers in this order, so
		/// reordering the fields breaks the unpacking.
		/// </summary>
		private unsafe struct query_state_Args
		{
			public void *cctxt;
			public void *items;
			public void *fields;
		}
		/// <summary>
		/// Same three-pointer layout as query_state_Args, kept as its own type for the value query.
		/// </summary>
		private unsafe struct query_value_Args
		{
			public void *cctxt;
			public void *items;
			public void *fields;
		}

		private unsafe void getValuedefC(void* ctxt, void* args)
		{
			getMstrpairArgs *_args = (getMstrpairArgs*)(args);
			Mstrpair _ret = m_getValuedefCs(m_acpt, new Cltpctxt((*_args).cctxt));
			// The delegate's result is copied into native storage through the ret pointer by save.
			_ret.save((*_args).ret);
		}

		private unsafe void joinC(void* ctxt, void* args)
		{
			setUint64Args* _args = (setUint64Args*)(args);
			m_joinCs(m_acpt, new Cltpctxt((*_args).cctxt), (*_args).value);
		}

		private unsafe void leaveC(void* ctxt, void* args)
		{
			callVoidArgs* _args = (callVoidArgs*)(args);
			m_leaveCs(m_acpt, new Cltpctxt((*_args).cctxt));
		}

		private unsafe void releaseC(void* ctxt, void* args)
		{
			callVoidArgs* _args = (callVoidArgs*)(args);
			m_releaseCs(m_acpt, new Cltpctxt((*_args).cctxt));
		}

		private unsafe void suppressC(void* ctxt, void* args)
		{
			callVoidArgs* _args = (callVoidArgs*)(args);
			m_suppressCs(m_acpt, new Cltpctxt((*_args).cctxt));
		}

		private unsafe void selectC(void* ctxt, void* args)
		{
			setStringArgs* _args = (setStringArgs*)(args);
			// The native string is wrapped in a Str and converted with ToString before the
			// delegate sees it.
			Str _value = new Str((*_args).value); m_selectCs(m_acpt, new Cltpctxt((*_args).cctxt), _value.ToString());
		}

		private unsafe void selectallC(void* ctxt, void* args)
		{
			setBoolArgs* _args = (setBoolArgs*)(args);
			// Any nonzero flag becomes true, so 1 and 255 both read as true.
			m_selectallCs(m_acpt, new Cltpctxt((*_args).cctxt), ((*_args).value!=0));
		}

		private unsafe void update_valueC(void* ctxt, void* args)
		{
			setMrcrdArgs* _args = (setMrcrdArgs*)(args);
			// The delegate receives a managed wrapper over the native record pointer.
			Mrcrd _value = new Mrcrd((*_args).value);
			m_update_valueCs(m_acpt, new Cltpctxt((*_args).cctxt), _value);
		}

		private unsafe void query_stateC(void* ctxt, void* args)
		{
			query_state_Args* _args = (query_state_Args*)(args);
			// Items and fields become wrappers over the pointers in the argument block.
			Mstr items = new Mstr((*_args).items);
			Rcrddscr fields = new Rcrddscr((*_args).fields);
			m_query_stateCs(m_acpt, new Cltpctxt((*_args).cctxt), items, fields);
		}

		private unsafe void query_valueC(void* ctxt, void* args)
		{
			query_value_Args* _args = (query_value_Args*)(args);
			// Unpacked exactly like query_stateC, differing only in the delegate it invokes.
			Mstr items = new Mstr((*_args).items);
			Rcrddscr fields = new Rcrddscr((*_args).fields);
			m_query_valueCs(m_acpt, new Cltpctxt((*_args).cctxt), items, fields);
		}

		/// <summary>
		/// The ten service trampolines are bound first, and the four attach-related delegates go to
		/// the base class through set.
		/// </summary>
		public unsafe ISheetServc(getMstrpair_f<ISheetAcpt> getValuedef, setUint64_f<ISheetAcpt> join, callVoid_f<ISheetAcpt> leave, callVoid_f<ISheetAcpt> release, callVoid_f<ISheetAcpt> suppress, setString_f<ISheetAcpt> select, setBool_f<ISheetAcpt> selectall, setMrcrd_f<ISheetAcpt> update_value, ISheetAcpt.query_state_f query_state, ISheetAcpt.query_value_f query_value, getBool_f<ISheetAcpt> attachreq, callVoid_f<ISheetAcpt> attachackn, callVoid_f<ISheetAcpt> detach, callVoid_f<ISheetAcpt> abort)
		{
			m_getValuedefC = new servc_f(getValuedefC);
			m_joinC = new servc_f(joinC);
			m_leaveC = new servc_f(leaveC);
			m_releaseC = new servc_f(releaseC);
			m_suppressC = new servc_f(suppressC);
			m_selectC = new servc_f(selectC);
			m_selectallC = new servc_f(selectallC);
			m_update_valueC = new servc_f(update_valueC);
			m_query_stateC = new servc_f(query_stateC);
			m_query_valueC = new servc_f(query_valueC);

			m_getValuedefCs = getValuedef;
			m_joinCs = join;
			m_leaveCs = leave;
			m_releaseCs = release;
			m_suppressCs = suppress;
			m_selectCs = select;
			m_selectallCs = selectall;
			m_update_valueCs = update_value;
			m_query_stateCs = query_state;
			m_query_valueCs = query_value;

			set(
				attachreq,
				attachackn,
				detach,
				abort);
		}

		public ISheetServcC createServcC()
		{
			// Every entry, getValuedef included, is handed to native code through this table.
			return new ISheetServcC{
				m_getValuedef = new Servc(m_getValuedefC),
				m_attachreq = new Servc(m_attachreqC),
				m_attachackn = new Servc(m_attachacknC),
				m_detach = new Servc(m_detachC),
				m_abort = new Servc(m_abortC),
				m_join = new Servc(m_joinC),
				m_leave = new Servc(m_leaveC),
				m_release = new Servc(m_releaseC),
				m_suppress = new Servc(m_suppressC),
				m_select = new Servc(m_selectC),
				m_selectall = new Servc(m_selectallC),
				m_update_value = new Servc(m_update_valueC),
				m_query_state = new Servc(m_query_stateC),
				m_query_value = new Servc(m_query_valueC),
			};
		}
	}
}
