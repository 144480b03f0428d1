/*
 * Binds the server side of the Strdisplay interface to the native library. The first class imports
 * the native constructor, destructor and per-request calls, and the second builds a native
 * acceptor wired to managed handlers. At construction the handlers are packed into an
 * IStrdisplayServc, which is pointed back at this acceptor and turned into an IStrdisplayServcC
 * struct of native-callable entries. That struct and the queue handle then create the native
 * object. Native code calls the handlers with a client context, and the handlers answer through
 * the set, setres and cb methods, passing the same context back.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//       C Interface Wrapper
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM

public class IStrdisplayAcptC: CommAcpt
{
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr /*IStrdisplayAcptC* */ IStrdisplayAcptC_new(ref IStrdisplayServcC sv, HandleRef que);
  
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_delete(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayAcptC_cbLock(HandleRef self, IntPtr cctxt);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayAcptC_cbInfo(HandleRef self, IntPtr cctxt);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint IStrdisplayAcptC_cbValue(HandleRef self, IntPtr cctxt);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_join_setres(HandleRef self, IntPtr cctxt, uint res);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_release_setres(HandleRef self, IntPtr cctxt, HandleRef info, HandleRef value);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_setLock(HandleRef self, HandleRef res, IntPtr cctxt);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_setInfo(HandleRef self, HandleRef res, IntPtr cctxt);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IStrdisplayAcptC_setValue(HandleRef self, HandleRef res, IntPtr cctxt);
}

//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//           Service Provider
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
public class IStrdisplayAcpt: IStrdisplayAcptC
{
  private IStrdisplayServc m_servc;
  private IStrdisplayServcC m_servcC;

  public IStrdisplayAcpt(
    Commque que,
    setUint64_f<IStrdisplayAcpt> join,
    callVoid_f<IStrdisplayAcpt> leave,
    callVoid_f<IStrdisplayAcpt> release,
    callVoid_f<IStrdisplayAcpt> suppress,
    getBool_f<IStrdisplayAcpt> attachreq = null,
    callVoid_f<IStrdisplayAcpt> attachackn = null,
    callVoid_f<IStrdisplayAcpt> detach = null,
    callVoid_f<IStrdisplayAcpt> abort = null)
  {
    m_servc = new IStrdisplayServc(join, leave, release, suppress, attachreq, attachackn, detach, abort);
    // Each dispatched callback passes this back reference as its first argument, so without it the
    // handlers would receive null.
    m_servc.m_acpt = this;
    m_servcC = m_servc.createServcC();

    // m_servcC is kept in a field and passed by reference. HandleRef ties this wrapper to the
    // pointer so the wrapper is not collected during native calls.
    m_hndl = new HandleRef(this, IStrdisplayAcptC_new(ref m_servcC, que.m_hndl));
  }

  ~IStrdisplayAcpt()
  {
    // The finalizer frees the native acceptor once this wrapper is collected.
    IStrdisplayAcptC_delete(m_hndl);
  }

  public void cbLock(Cltpctxt cctxt)
  {
    // The uint returned by the native call is discarded.
    IStrdisplayAcptC_cbLock(m_hndl, cctxt);
  }

  public void cbInfo(Cltpctxt cctxt)
  {
    IStrdisplayAcptC_cbInfo(m_hndl, cctxt);
  }

  public void cbValue(Cltpctxt cctxt)
  {
    IStrdisplayAcptC_cbValue(m_hndl, cctxt);
  }

  public void join_setres(Cltpctxt cctxt, bool res)
  {
    // The bool is sent as 1 or 0, together with the context of the request it answers.
    IStrdisplayAcptC_join_setres(m_hndl, cctxt, (uint)(res ? 1 : 0));
  }

  public void release_setres(Cltpctxt cctxt, string info, string value)
  {
    // Both strings are wrapped in Str objects, so only their native handles cross into native
    // code.
    Str info_s = new Str(info);
    Str value_s = new Str(value);
    IStrdisplayAcptC_release_setres(m_hndl, cctxt, info_s.m_hndl, value_s.m_hndl);
  }

  public void setLock(IStrdisplayLock res, Cltpctxt cctxt)
  {
    IStrdisplayAcptC_setLock(m_hndl, res.m_hndl, cctxt);
  }

  public void setInfo(IStrdisplayInfo res, Cltpctxt cctxt)
  {
    IStrdisplayAcptC_setInfo(m_hndl, res.m_hndl, cctxt);
  }

  public void setValue(IStrdisplayValue res, Cltpctxt cctxt)
  {
    IStrdisplayAcptC_setValue(m_hndl, res.m_hndl, cctxt);
  }
}
} // namespace lanlador
