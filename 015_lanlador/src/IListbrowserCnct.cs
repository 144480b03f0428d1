/*
 * Wraps the connecting side of the list browser protocol around a native object created from a
 * table of optional callbacks. The constructor builds IListbrowserCallb, links it back to this
 * object and converts it to IListbrowserCallbC for IListbrowserCnctC_new. It then reads five
 * sub-object handles once and caches them. Request methods turn bools into 1 or 0 and strings into
 * Str, then return the native Int32 result. The *_readres methods fill caller-supplied objects
 * through their handles.
 */
namespace lanlador
{
  using System;
  using System.Runtime.InteropServices;

  public class IListbrowserCnct : IListbrowserCnctC
  {
    private IListbrowserCallb m_callb;

    private IListbrowserCallbC m_callbC;

    /// <summary>
    /// The five cached handles are fetched once, right after the native object is created, and
    /// every get* call reuses them.
    /// </summary>
    private HandleRef m_lock;

    private HandleRef m_list;

    private HandleRef m_state;

    private HandleRef m_value;

    private HandleRef m_cursor;

    public IListbrowserCnct(
      cbVoid_f<IListbrowserCnct> lck = null, cbVoid_f<IListbrowserCnct> list = null,
      cbVoid_f<IListbrowserCnct> state = null, cbVoid_f<IListbrowserCnct> value= null, 
      cbVoid_f<IListbrowserCnct> cursor= null, cbVoid_f<IListbrowserCnct> connect = null, 
      cbVoid_f<IListbrowserCnct> disconn = null, cbVoid_f<IListbrowserCnct> abort = null, 
      cbVoid_f<IListbrowserCnct> open = null, cbVoid_f<IListbrowserCnct> close = null, 
      cbInt16_f<IListbrowserCnct> respond = null)
    {
      m_callb = new IListbrowserCallb(lck, list, state, value, cursor, connect, disconn, abort, open, 
                                      close, respond);
      m_callb.m_cnct = this;
      m_callbC = m_callb.createCallbC();
      m_hndl = new HandleRef(this, IListbrowserCnctC_new(ref m_callbC));

      // Each sub-handle's HandleRef names this connector as its wrapper, so the connector stays
      // alive while a native call uses that handle.
      m_lock = new HandleRef(this, IListbrowserCnctC_getLock(m_hndl));
      m_list = new HandleRef(this, IListbrowserCnctC_getList(m_hndl));
      m_state = new HandleRef(this, IListbrowserCnctC_getState(m_hndl));
      m_value = new HandleRef(this, IListbrowserCnctC_getValue(m_hndl));
      m_cursor = new HandleRef(this, IListbrowserCnctC_getCursor(m_hndl));
    }

    ~IListbrowserCnct()
    {
      IListbrowserCnctC_delete(m_hndl);
    }

    public Mstrpair getValuedef()
    {
      return new Mstrpair(IListbrowserCnctC_getValuedef(m_hndl));
    }

    public Int32 join(UInt64 sctxt)
    {
      return IListbrowserCnctC_join(m_hndl, sctxt);
    }

    public Int32 leave()
    {
      return IListbrowserCnctC_leave(m_hndl);
    }

    public Int32 release()
    {
      return IListbrowserCnctC_release(m_hndl);
    }

    public Int32 suppress(bool clr)
    {
      // True is sent as 1 and false as 0.
      return IListbrowserCnctC_suppress(m_hndl, clr? (UInt32)1 : (UInt32)0);
    }

    public Int32 select(string itm)
    {
      Str itm_Str = new Str(itm);
      return IListbrowserCnctC_select(m_hndl, itm_Str.m_hndl);
    }

    public Int32 selectall(bool mode)
    {
      return IListbrowserCnctC_selectall(m_hndl, mode? (UInt32)1 : (UInt32)0);
    }

    public Int32 update_cursor(string pos)
    {
      Str pos_Str = new Str(pos);
      return IListbrowserCnctC_update_cursor(m_hndl, pos_Str.m_hndl);
    }

    public Int32 query_state(Mstr items, Rcrddscr fields)
    {
      return IListbrowserCnctC_query_state(m_hndl, items.m_hndl, fields.m_hndl);
    }

    public Int32 query_value(Mstr items, Rcrddscr fields)
    {
      Str mk_Str = new Str();
      // A new Str built with no argument fills the extra native parameter; callers have no way to
      // supply that value.
      return IListbrowserCnctC_query_value(m_hndl, items.m_hndl, mk_Str.m_hndl, fields.m_hndl);
    }

    public void join_readres(ref bool lck)
    {
      UInt32 lck_UInt_t = 0;
      IListbrowserCnctC_join_readres(m_hndl, ref lck_UInt_t);
      // Any nonzero value written by the native call reads as true, so a result of 2 gives lck =
      // true, and 0 gives false.
      lck = (lck_UInt_t != 0);
    }

    public void release_readres(ref Mstr itemlist, ref string cursor)
    {
      Str cursor_Str = new Str();
      // The item list is filled through its existing handle and never reassigned, so it must
      // already be a non-null Mstr.
      IListbrowserCnctC_release_readres(m_hndl, itemlist.m_hndl, cursor_Str.m_hndl);
      // The cursor text is read back from the temporary Str after the native call has received its
      // handle.
      cursor = cursor_Str.ToString();
    }

    public void query_state_readres(ref Mrcrd res)
    {
      IListbrowserCnctC_query_state_readres(m_hndl, res.m_hndl);
    }

    public void query_value_readres(ref Mrcrd res)
    {
      IListbrowserCnctC_query_value_readres(m_hndl, res.m_hndl);
    }

    public IListbrowserLock getLock()
    {
      // Each call returns a new wrapper object, but all of them share the one cached native
      // handle.
      return new IListbrowserLock(m_lock);
    }

    public IListbrowserList getList()
    {
      return new IListbrowserList(m_list);
    }

    public IListbrowserState getState()
    {
      return new IListbrowserState(m_state);
    }

    public IListbrowserValue getValue()
    {
      return new IListbrowserValue(m_value);
    }

    public IListbrowserCursor getCursor()
    {
      return new IListbrowserCursor(m_cursor);
    }
  }
}
