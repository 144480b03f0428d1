/*
 * Adapts calls from native code to the managed handlers on the acceptor side. For each of ten
 * operations it stores two things: a servc_f trampoline and the caller's handler. Native code
 * calls the trampoline with an untyped args pointer. The trampoline casts that pointer to the
 * operation's argument struct, unpacks it into managed values, and passes them with m_acpt and a
 * Cltpctxt to the handler. createServcC gathers these trampolines, plus the attach, detach and
 * abort ones, into an IListbrowserServcC table.
 */
namespace lanlador
{
  /**
   * The Listbrowser Service class
   */
  internal class IListbrowserServc : CommServc<IListbrowserAcpt>
  {
    /// <summary>
    /// The servc_f fields hold the trampolines that createServcC wraps, and storing them keeps each
    /// delegate reachable for as long as the service is.
    /// </summary>
    private servc_f m_getValuedefC;

    private servc_f m_joinC;

    private servc_f m_leaveC;

    private servc_f m_releaseC;

    private servc_f m_suppressC;

    private servc_f m_selectC;

    private servc_f m_selectallC;

    private servc_f m_update_cursorC;

    private servc_f m_query_stateC;

    private servc_f m_query_valueC;

    /// <summary>
    /// The *Cs fields hold the caller's handlers, and each trampoline invokes one; a null handler
    /// therefore throws NullReferenceException when its operation arrives.
    /// </summary>
    private getMstrpair_f<IListbrowserAcpt> m_getValuedefCs;

    private setUint64_f<IListbrowserAcpt> m_joinCs;

    private callVoid_f<IListbrowserAcpt> m_leaveCs;

    private callVoid_f<IListbrowserAcpt> m_releaseCs;

    private setBool_f<IListbrowserAcpt> m_suppressCs;

    private setString_f<IListbrowserAcpt> m_selectCs;

    private setBool_f<IListbrowserAcpt> m_selectallCs;

    private setString_f<IListbrowserAcpt> m_update_cursorCs;

    private IListbrowserAcpt.query_state_f m_query_stateCs;

    private IListbrowserAcpt.query_value_f m_query_valueCs;

    /// <summary>
    /// Every trampoline ignores ctxt and reads only args, so the layout of args must match the
    /// struct it is cast to.
    /// </summary>
    unsafe void getValuedefC(void* ctxt, void* args)
    {
      getMstrpairArgs* args_getMstrpairArgs = (getMstrpairArgs*)args;
      Mstrpair res = m_getValuedefCs(m_acpt, new Cltpctxt(args_getMstrpairArgs->cctxt));
      // The handler's Mstrpair is saved into the native ret slot, which makes this the only
      // trampoline that hands a value back.
      res.save(args_getMstrpairArgs->ret);
    }

    unsafe void joinC(void* ctxt, void* args)
    {
      setUint64Args* args_setUint64Args = (setUint64Args*)args;
      m_joinCs(m_acpt, new Cltpctxt(args_setUint64Args->cctxt), args_setUint64Args->value);
    }

    unsafe void leaveC(void* ctxt, void* args)
    {
      callVoidArgs* args_callVoidArgs = (callVoidArgs*)args;
      m_leaveCs(m_acpt, new Cltpctxt(args_callVoidArgs->cctxt));
    }

    unsafe void releaseC(void* ctxt, void* args)
    {
      callVoidArgs* args_callVoidArgs = (callVoidArgs*)args;
      m_releaseCs(m_acpt, new Cltpctxt(args_callVoidArgs->cctxt));
    }

    unsafe void suppressC(void* ctxt, void* args)
    {
      setBoolArgs* args_setBoolArgs = (setBoolArgs*)args;
      // Native booleans arrive as integers, and any nonzero value becomes true, so a value of 2
      // reaches the handler as true.
      m_suppressCs(m_acpt, new Cltpctxt(args_setBoolArgs->cctxt), args_setBoolArgs->value != 0);
    }

    unsafe void selectC(void* ctxt, void* args)
    {
      setStringArgs* args_setStringArgs = (setStringArgs*)args;
      // The native string is wrapped in a Str and turned into a managed string before the handler
      // sees it.
      Str itm = new Str(args_setStringArgs->value);
      m_selectCs(m_acpt, new Cltpctxt(args_setStringArgs->cctxt), itm.ToString());
    }

    unsafe void selectallC(void* ctxt, void* args)
    {
      setBoolArgs* args_setBoolArgs = (setBoolArgs*)args;
      m_selectallCs(m_acpt, new Cltpctxt(args_setBoolArgs->cctxt), args_setBoolArgs->value != 0);
    }

    unsafe void update_cursorC(void* ctxt, void* args)
    {
      setStringArgs* args_setStringArgs = (setStringArgs*)args;
      Str itm = new Str(args_setStringArgs->value);
      m_update_cursorCs(m_acpt, new Cltpctxt(args_setStringArgs->cctxt), itm.ToString());
    }

    unsafe void query_stateC(void* ctxt, void* args)
    {
      query_state_Args* args_query_state_Args = (query_state_Args*)args;
      // The items and fields become Mstr and Rcrddscr wrappers built from the native pointers in
      // args.
      Mstr items = new Mstr(args_query_state_Args->items);
      Rcrddscr fields = new Rcrddscr(args_query_state_Args->fields);
      m_query_stateCs(m_acpt, new Cltpctxt(args_query_state_Args->cctxt), items, fields);
    }

    unsafe void query_valueC(void* ctxt, void* args)
    {
      query_value_Args* args_query_value_Args = (query_value_Args*)args;
      Mstr items = new Mstr(args_query_value_Args->items);
      Rcrddscr fields = new Rcrddscr(args_query_value_Args->fields);
      m_query_valueCs(m_acpt, new Cltpctxt(args_query_value_Args->cctxt), items, fields);
    }

    public unsafe IListbrowserServc(
      getMstrpair_f<IListbrowserAcpt> getValuedef, setUint64_f<IListbrowserAcpt> join,
      callVoid_f<IListbrowserAcpt> leave, callVoid_f<IListbrowserAcpt> release, setBool_f<IListbrowserAcpt> suppress, 
      setString_f<IListbrowserAcpt> select, setBool_f<IListbrowserAcpt> selectall, 
      setString_f<IListbrowserAcpt> update_cursor, IListbrowserAcpt.query_state_f query_state,
      IListbrowserAcpt.query_value_f query_value, getBool_f<IListbrowserAcpt> attachreq,
      callVoid_f<IListbrowserAcpt> attachackn, callVoid_f<IListbrowserAcpt> detach,
      callVoid_f<IListbrowserAcpt> abort)
    {
      // Each trampoline is created once here, so createServcC reuses the same delegate instances
      // however often it is called.
      m_getValuedefC = new servc_f(getValuedefC);
      m_joinC = new servc_f(joinC);
      m_leaveC = new servc_f(leaveC);
      m_releaseC = new servc_f(releaseC);
      m_suppressC = new servc_f(suppressC);
      m_selectC = new servc_f(selectC);
      m_selectallC = new servc_f(selectallC);
      m_update_cursorC = new servc_f(update_cursorC);
      m_query_stateC = new servc_f(query_stateC);
      m_query_valueC = new servc_f(query_valueC);

      m_getValuedefCs = getValuedef;
      m_joinCs = join;
      m_leaveCs = leave;
      m_releaseCs = release;
      m_suppressCs = suppress;
      m_selectCs = select;
      m_selectallCs = selectall;
      m_update_cursorCs = update_cursor;
      m_query_stateCs = query_state;
      m_query_valueCs = query_value;
      set(attachreq, attachackn, detach, abort);
    }

    public IListbrowserServcC createServcC()
    {
      // A new table is built on each call, but every entry wraps a stored delegate field.
      IListbrowserServcC cv = new IListbrowserServcC();

      // The attach, acknowledge, detach and abort trampolines are not declared in this class; they
      // come from CommServc and follow the handlers the constructor passed to set.
      cv.m_attachreq = new Servc(m_attachreqC);
      cv.m_attachackn = new Servc(m_attachacknC);
      cv.m_detach = new Servc(m_detachC);
      cv.m_abort = new Servc(m_abortC);
      cv.m_getValuedef = new Servc(m_getValuedefC);
      cv.m_join = new Servc(m_joinC);
      cv.m_leave = new Servc(m_leaveC);
      cv.m_release = new Servc(m_releaseC);
      cv.m_suppress = new Servc(m_suppressC);
      cv.m_select = new Servc(m_selectC);
      cv.m_selectall = new Servc(m_selectallC);
      cv.m_update_cursor = new Servc(m_update_cursorC);
      cv.m_query_state = new Servc(m_query_stateC);
      cv.m_query_value = new Servc(m_query_valueC);
      return cv;
    }
  }
}
