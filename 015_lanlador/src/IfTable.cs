/*
 * Exposes a component's table data to list-browser clients by dispatching requests to component
 * methods found by reflection. The constructor resolves methods named from a prefix and hands
 * bound request handlers to an IListbrowserAcpt. Each handler locates the client's PfRep, invokes
 * the component method and either responds at once or leaves the response for later when the
 * component marks the request deferred. Deferred query results come back through QueryStateResult
 * and QueryValueResult. The cb methods push fresh list, state, value or cursor data to every
 * released client. cbLock sends the lock flag to every known client.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace lanlador {
	public class IfTable : IfBase<IListbrowserAcpt,IfTable> {
	
		private MethodInfo m_getValuedef;
	
		private MethodInfo m_getItemlist;
	
		private MethodInfo m_getCursor;
	
		private MethodInfo m_onClear;
	
		private MethodInfo m_onSelect;
	
		private MethodInfo m_onSelectAll;
	
		private MethodInfo m_onUpdateCursor;
	
		private MethodInfo m_onQueryState;
	
		private MethodInfo m_onQueryValue;
	
		/// <summary>
		/// pfx selects the component methods. For example, pfx "tbl" looks up public methods named
		/// "tbl_getValuedef", "tbl_onSelect" and so on.
		/// </summary>
		public IfTable(string pfx, ToolComp comp, IfHandler onAbort=null, IfHandler onFirstClt=null, IfHandler onLastClt=null, IfHandler onFirstSubscr=null, IfHandler onLastSubscr=null) : base(comp, onAbort, onFirstClt, onLastClt, onFirstSubscr, onLastSubscr) {
			var tcmp = comp.GetType();
			// GetMethod returns null when no public method has that name and throws
			// AmbiguousMatchException when several overloads share it. A null entry only fails
			// later, when it is invoked.
			m_getValuedef = tcmp.GetMethod(pfx+"_getValuedef");
			m_getItemlist = tcmp.GetMethod(pfx+"_getItemlist");
			m_getCursor= tcmp.GetMethod(pfx+"_getCursor");
			m_onClear = tcmp.GetMethod(pfx+"_onClear");
			m_onSelect = tcmp.GetMethod(pfx+"_onSelect");
			m_onSelectAll = tcmp.GetMethod(pfx+"_onSelectAll");
			m_onUpdateCursor = tcmp.GetMethod(pfx+"_onUpdateCursor");
			m_onQueryState = tcmp.GetMethod(pfx+"_onQueryState");
			m_onQueryValue = tcmp.GetMethod(pfx+"_onQueryValue");
			// The handlers are positional: null fills the slot after attachreq, so that entry gets
			// no handler from this class.
			m_acpt = new IListbrowserAcpt(comp.getQueue(),
				getValuedef,
				join,
				leave,
				release,
				suppress,
				select,
				selectall,
				update_cursor,
				query_state,
				query_value,
				attachreq,
				null,
				detach,
				abort
			);
		}
	
		public void cbList() {
			// Nothing is sent unless the interface is open and at least one client is in
			// m_released.
			if (!isopen() || m_released.Count == 0) return;
			// One callback object and one item-list fetch are shared by all released clients. Each
			// client's reference is set right before its callback is fired.
			var cbref=new IListbrowserList();
			var itemlist=(Mstr)m_getItemlist.Invoke(m_comp,new object[]{this});
			cbref.setItemlist(itemlist);
			foreach (PfRep pfr in m_released) {
				m_acpt.setList(cbref,pfr);
				m_acpt.cbList(pfr);
			}
		}

		public void cbState(Mstr items) {
			if (!isopen() || m_released.Count == 0) return;
			var cbref=new IListbrowserState();
			cbref.setItems(items);
			foreach (PfRep pfr in m_released) {
				m_acpt.setState(cbref,pfr);
				m_acpt.cbState(pfr);
			}
		}

		public void cbValue(Mstr items) {
			if (!isopen() || m_released.Count == 0) return;
			var cbref=new IListbrowserValue();
			cbref.setItems(items);
			foreach (PfRep pfr in m_released) {
				m_acpt.setValue(cbref,pfr);
				m_acpt.cbValue(pfr);
			}
		}

		public void cbCursor() {
			if (!isopen() || m_released.Count == 0) return;
			var cbref=new IListbrowserCursor();
			var pos=(string)m_getCursor.Invoke(m_comp,new object[]{this});
			cbref.setPos(pos);
			foreach (PfRep pfr in m_released) {
				m_acpt.setCursor(cbref,pfr);
				m_acpt.cbCursor(pfr);
			}
		}

		/// <summary>
		/// Only a PfRep owned by this interface is accepted; a null one or one from another
		/// interface is ignored.
		/// </summary>
		public void QueryStateResult(PfRep pfr, Mrcrd res) {
			if (pfr != null && pfr.m_iact == this)
				m_acpt.query_state_setres(pfr,res);
		}

		public void QueryValueResult(PfRep pfr, Mrcrd res) {
			if (pfr != null && pfr.m_iact == this)
				m_acpt.query_value_setres(pfr,res);
		}

		protected override IfTable ToIact() {
			return this;
		}

		protected override void join_setres(Cltpctxt cctxt) {
			// A joining client learns the current lock flag in its join result.
			m_acpt.join_setres(cctxt,m_locked);
		}

		protected override void release_setres(Cltpctxt cctxt) {
			// A released client receives the full item list and the cursor in its release result,
			// so it starts in sync before any cb push.
			var itemlist=(Mstr)m_getItemlist.Invoke(m_comp,new object[]{this});
			var cursor=(string)m_getCursor.Invoke(m_comp,new object[]{this});
			m_acpt.release_setres(cctxt,itemlist,cursor);
		}

		/// <summary>
		/// Unlike the cb pushes, this goes to every entry in m_pfreps, not only released clients.
		/// </summary>
		protected override void cbLock(bool val) {
			var iobj=new IListbrowserLock();
			iobj.setState(val);
			foreach (KeyValuePair<Int64,PfRep> kv in m_pfreps) {
				m_acpt.setLock(iobj,kv.Value);
				m_acpt.cbLock(kv.Value);
			}
		}

		private Mstrpair getValuedef(IListbrowserAcpt acpt, Cltpctxt cctxt) {
			try {
				return (Mstrpair)m_getValuedef.Invoke(m_comp,new object[]{this});
			} catch (Exception e) {
				Console.WriteLine("{0}.getValuedef(): Exception occured {1}",m_acpt.getName(),e);
				// When the component method throws, clients get an empty default Mstrpair instead
				// of an error.
				return new Mstrpair();
			}
		}

		private void suppress(IListbrowserAcpt acpt, Cltpctxt cctxt, bool clr) {
			try {
				var  pfr = findPfRep(cctxt);
				// The component clear method is called only when clr is set. Suppression, the
				// PfRep reset and a success response of 0 follow either way.
				if (clr) m_onClear.Invoke(m_comp,new object[]{this,pfr});
				onsuppress(pfr);
				pfr.reset();
				acpt.respond(cctxt,0);
			} catch (Exception e) {
				Console.WriteLine("{0}.suppress(): Exception occured {1}",m_acpt.getName(),e);
			}
		}

		private void select(IListbrowserAcpt acpt, Cltpctxt cctxt, string itm) {
			try {
				var  pfr = findPfRep(cctxt);
				object[] args = new object[]{this,pfr,itm};
				m_onSelect.Invoke(m_comp,args);
				// A component that set m_deferred must answer later itself. Otherwise the response
				// goes out now with the PfRep's result, and the error flag is cleared for the next
				// request.
				if (!pfr.m_deferred) {
					acpt.respond(cctxt,pfr.retval());
					pfr.m_error = false;
				}
			} catch (Exception e) {
				// If anything above throws, the exception is logged and this method sends no
				// response.
				Console.WriteLine("{0}.select(): Exception occured {1}",m_acpt.getName(),e);
			}
		}

		private void selectall(IListbrowserAcpt acpt, Cltpctxt cctxt, bool mode) {
			try {
				var  pfr = findPfRep(cctxt);
				object[] args = new object[]{this,pfr,mode};
				m_onSelectAll.Invoke(m_comp,args);
				// Same deferred-or-immediate rule as select, with mode passed to the component.
				if (!pfr.m_deferred) {
					acpt.respond(cctxt,pfr.retval());
					pfr.m_error = false;
				}
			} catch (Exception e) {
				Console.WriteLine("{0}.selectall(): Exception occured {1}",m_acpt.getName(),e);
			}
		}

		private void update_cursor(IListbrowserAcpt acpt, Cltpctxt cctxt, string pos) {
			try {
				var  pfr = findPfRep(cctxt);
				object[] args = new object[]{this,pfr,pos};
				m_onUpdateCursor.Invoke(m_comp,args);
				// The component receives the requested position; the response follows the same
				// deferred rule.
				if (!pfr.m_deferred) {
					acpt.respond(cctxt,pfr.retval());
					pfr.m_error = false;
				}
			} catch (Exception e) {
				Console.WriteLine("{0}.update_cursor(): Exception occured {1}",m_acpt.getName(),e);
			}
		}

		private void query_state(IListbrowserAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields) {
			try {
				var  pfr = findPfRep(cctxt);
				object[] args = new object[]{this,pfr,items,fields};
				m_onQueryState.Invoke(m_comp,args);
				// A deferred query is answered through QueryStateResult, which forwards the record
				// to the acceptor.
				if (!pfr.m_deferred) {
					acpt.respond(cctxt,pfr.retval());
					pfr.m_error = false;
				}
			} catch (Exception e) {
				Console.WriteLine("{0}.query_state(): Exception occured {1}",m_acpt.getName(),e);
			}
		}

		private void query_value(IListbrowserAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields) {
			try {
				var  pfr = findPfRep(cctxt);
				object[] args = new object[]{this,pfr,items,fields};
				m_onQueryValue.Invoke(m_comp,args);
				// A deferred query is answered through QueryValueResult.
				if (!pfr.m_deferred) {
					acpt.respond(cctxt,pfr.retval());
					pfr.m_error = false;
				}
			} catch (Exception e) {
				Console.WriteLine("{0}.query_value(): Exception occured {1}",m_acpt.getName(),e);
			}
		}
	}
}
