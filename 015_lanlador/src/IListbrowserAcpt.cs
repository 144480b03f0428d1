/*
 * Binds the acceptor side of the list browser protocol to native entry points in lanlador.dll and
 * exposes them as instance methods. IListbrowserAcptC only declares the cdecl imports.
 * IListbrowserAcpt builds an IListbrowserServc from the caller's handlers and turns it into an
 * IListbrowserServcC table. It then hands that table, with the queue handle, to the native
 * constructor. After that, the cb*, *_setres and set* methods each forward m_hndl, the context
 * cast to a pointer, and any result handles to the matching import.
 */
namespace lanlador
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// This class holds only the native declarations; it does not declare the handle m_hndl that the
  /// subclass uses, so that handle comes from CommAcpt.
  /// </summary>
  public class IListbrowserAcptC : CommAcpt
  {
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern IntPtr IListbrowserAcptC_new(ref IListbrowserServcC sv, HandleRef que);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern UInt32 IListbrowserAcptC_cbLock(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern UInt32 IListbrowserAcptC_cbList(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern UInt32 IListbrowserAcptC_cbState(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern UInt32 IListbrowserAcptC_cbValue(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern UInt32 IListbrowserAcptC_cbCursor(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_join_setres(HandleRef self, IntPtr cctxt, UInt32 res);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_release_setres(HandleRef self, IntPtr cctxt, HandleRef itemlist, HandleRef cursor);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_query_state_setres(HandleRef self, IntPtr cctxt, HandleRef qryres);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_query_value_setres(HandleRef self, IntPtr cctxt, HandleRef qryres);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_setLock(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_setList(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_setState(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_setValue(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    protected static extern void IListbrowserAcptC_setCursor(HandleRef self, HandleRef res, IntPtr cctxt);
  }

  /**
   * The class, encapsulating the implementation of the protocol from the namespace side of the communication. Any
   suitable Comm namespace application may extend this class and provide that way convenient organization of
   code, integrated with the definition of protocol. The creation of varios instances of this class may result
   into parallel realizations od the same protocol.
  */
  public class IListbrowserAcpt : IListbrowserAcptC
  {
    /// <summary>
    /// Keeps the service object, and with it the delegates the native table was built from,
    /// reachable for as long as this acceptor is.
    /// </summary>
    private IListbrowserServc m_servc;

    /// <summary>
    /// Holds the callback table produced by m_servc.createServcC, which is passed by reference to
    /// IListbrowserAcptC_new.
    /// </summary>
    private IListbrowserServcC m_servcC;

    /// <summary>
    /// The ten protocol handlers are required, while the four attach, acknowledge, detach and abort
    /// handlers default to null and are passed straight to the service.
    /// </summary>
    public IListbrowserAcpt(
      Commque que, getMstrpair_f<IListbrowserAcpt> getValuedef, setUint64_f<IListbrowserAcpt> join,
      callVoid_f<IListbrowserAcpt> leave, callVoid_f<IListbrowserAcpt> release, setBool_f<IListbrowserAcpt> suppress,
      setString_f<IListbrowserAcpt> select, setBool_f<IListbrowserAcpt> selectall,
      setString_f<IListbrowserAcpt> update_cursor, query_state_f query_state, query_value_f query_value, 
      getBool_f<IListbrowserAcpt> attachreq = null, callVoid_f<IListbrowserAcpt> attachackn = null,
      callVoid_f<IListbrowserAcpt> detach = null, callVoid_f<IListbrowserAcpt> abort = null)
    {
      m_servc = new IListbrowserServc(getValuedef, join, leave, release, suppress, select, selectall,
                                      update_cursor, query_state, query_value, attachreq, attachackn, detach, abort);
      // The back-reference is set before the native object exists because every trampoline in the
      // service passes m_acpt as the first argument to the user handler.
      m_servc.m_acpt = this;
      // The table must exist before the native constructor runs, since that constructor receives
      // it by reference.
      m_servcC = m_servc.createServcC();
      // The HandleRef is tied to this object, which keeps the acceptor alive for the duration of
      // each native call that uses m_hndl.
      m_hndl = new HandleRef(this, IListbrowserAcptC_new(ref m_servcC, que.m_hndl));
    }

    ~IListbrowserAcpt()
    {
      // This finalizer runs when the object is collected, and it is the only place in these files
      // that calls the native delete for the acceptor.
      IListbrowserAcptC_delete(m_hndl);
    }

    public void cbLock(Cltpctxt cctxt)
    {
      // The native status is dropped, so callers of cbLock and the other cb* wrappers cannot tell
      // whether the call succeeded.
      IListbrowserAcptC_cbLock(m_hndl, (IntPtr)cctxt);
    }

    public void cbList(Cltpctxt cctxt)
    {
      IListbrowserAcptC_cbList(m_hndl, (IntPtr)cctxt);
    }

    public void cbState(Cltpctxt cctxt)
    {
      IListbrowserAcptC_cbState(m_hndl, (IntPtr)cctxt);
    }

    public void cbValue(Cltpctxt cctxt)
    {
      IListbrowserAcptC_cbValue(m_hndl, (IntPtr)cctxt);
    }

    public void cbCursor(Cltpctxt cctxt)
    {
      IListbrowserAcptC_cbCursor(m_hndl, (IntPtr)cctxt);
    }

    public void join_setres(Cltpctxt cctxt, bool res)
    {
      // The boolean is mapped to a UInt32 for the native side; for example, res = true sends 1 and
      // false sends 0.
      IListbrowserAcptC_join_setres(m_hndl, (IntPtr)cctxt, res? (UInt32)1 : (UInt32)0);
    }

    public void release_setres(Cltpctxt cctxt, Mstr itemlist, string cursor)
    {
      // The cursor text is wrapped in a new Str so that it crosses as a handle next to the item
      // list's handle.
      Str cursor_Str = new Str(cursor);
      IListbrowserAcptC_release_setres(m_hndl, (IntPtr)cctxt, itemlist.m_hndl, cursor_Str.m_hndl);
    }

    public void query_state_setres(Cltpctxt cctxt, Mrcrd res)
    {
      // Only the record's handle crosses, so res must be non-null because its m_hndl is read.
      IListbrowserAcptC_query_state_setres(m_hndl, (IntPtr)cctxt, res.m_hndl);
    }

    public void query_value_setres(Cltpctxt cctxt, Mrcrd res)
    {
      IListbrowserAcptC_query_value_setres(m_hndl, (IntPtr)cctxt, res.m_hndl);
    }

    public void setLock(IListbrowserLock res, Cltpctxt cctxt)
    {
      // Both arguments must be non-null because their handles are read before the native call.
      IListbrowserAcptC_setLock(m_hndl, res.m_hndl, (IntPtr)cctxt);
    }

    public void setList(IListbrowserList res, Cltpctxt cctxt)
    {
      IListbrowserAcptC_setList(m_hndl, res.m_hndl, (IntPtr)cctxt);
    }

    public void setState(IListbrowserState res, Cltpctxt cctxt)
    {
      IListbrowserAcptC_setState(m_hndl, res.m_hndl, (IntPtr)cctxt);
    }

    public void setValue(IListbrowserValue res, Cltpctxt cctxt)
    {
      IListbrowserAcptC_setValue(m_hndl, res.m_hndl, (IntPtr)cctxt);
    }

    public void setCursor(IListbrowserCursor res, Cltpctxt cctxt)
    {
      IListbrowserAcptC_setCursor(m_hndl, res.m_hndl, (IntPtr)cctxt);
    }

    /// <summary>
    /// This is the handler shape that IListbrowserServc.query_stateC invokes with the acceptor, the
    /// request context, and wrappers around the native item list and field descriptor.
    /// </summary>
    public delegate void query_state_f(IListbrowserAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields);

    /// <summary>
    /// It has the same shape as query_state_f and is invoked by IListbrowserServc.query_valueC.
    /// </summary>
    public delegate void query_value_f(IListbrowserAcpt acpt, Cltpctxt cctxt, Mstr items, Rcrddscr fields);
  }
}
