/*
 * Routes calls from native code to managed handlers on the server side. Each native entry point
 * takes an opaque context and an argument block. It casts the block to the matching argument
 * struct, wraps the client context pointer in a Cltpctxt, and invokes the managed handler with the
 * stored acceptor. CommServc supplies the attach, acknowledge, detach and abort entries with
 * default handlers. IStrdisplayServc adds join, leave, release and suppress, then packs all eight
 * delegates into an IStrdisplayServcC for the native constructor.
 */
namespace lanlador
{
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//  Base: Server side calls
// (dispatch calls to specifc object)
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM

public class CommServc<Acpt>
{
  internal Acpt m_acpt;

  /// <summary>
  /// These delegates are handed to native code, and holding them in fields keeps them reachable for
  /// as long as this object is.
  /// </summary>
  protected servc_f m_attachreqC;
  protected servc_f m_attachacknC;
  protected servc_f m_detachC;
  protected servc_f m_abortC;

  protected getBool_f<Acpt> m_attachreqCs;
  protected callVoid_f<Acpt> m_attachacknCs;
  protected callVoid_f<Acpt> m_detachCs;
  protected callVoid_f<Acpt> m_abortCs;

  unsafe void attachreqC(void* ctxt, void* args)
  {
    getBoolArgs* cargs = (getBoolArgs*)args;
    // The managed bool is written back through the ret pointer as 1 or 0, so false stores 0.
    uint res = m_attachreqCs(m_acpt, new Cltpctxt(cargs->cctxt)) ? (uint)1 : (uint) 0;
    *cargs->ret =res;
  }

  unsafe void attachacknC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_attachacknCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }

  unsafe void detachC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_detachCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }

  unsafe void abortC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_abortCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }

  unsafe protected CommServc()
  {
    m_acpt = default(Acpt);
    m_attachreqC = new servc_f(attachreqC);
    m_attachacknC = new servc_f(attachacknC);
    m_detachC = new servc_f(detachC);
    m_abortC = new servc_f(abortC);

    // By default every attach request is accepted and the other events are ignored, so handlers
    // left null in set keep these defaults.
    m_attachreqCs = (Acpt acpt, Cltpctxt cctxt) => true;
    m_attachacknCs = (Acpt acpt, Cltpctxt cctxt) => { };
    m_detachCs = (Acpt acpt, Cltpctxt cctxt) => { };
    m_abortCs = (Acpt acpt, Cltpctxt cctxt) => { };
  }

  public void set(
    getBool_f<Acpt> attachreq,
    callVoid_f<Acpt> attachackn,
    callVoid_f<Acpt> detach,
    callVoid_f<Acpt> abort
  )
  {
    // Only non-null arguments replace the current handler, and a null keeps the default or the one
    // set earlier.
    if (attachreq != null) m_attachreqCs = attachreq;
    if (attachackn != null) m_attachacknCs = attachackn;
    if (detach != null) m_detachCs = detach;
    if (abort != null) m_abortCs = abort;
  }
}

//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
// Service class
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM

internal class IStrdisplayServc: CommServc<IStrdisplayAcpt>
{
  private servc_f m_joinC;
  private servc_f m_leaveC;
  private servc_f m_releaseC;
  private servc_f m_suppressC;

  setUint64_f<IStrdisplayAcpt> m_joinCs;
  callVoid_f<IStrdisplayAcpt> m_leaveCs;
  callVoid_f<IStrdisplayAcpt> m_releaseCs;
  callVoid_f<IStrdisplayAcpt> m_suppressCs;

  unsafe void joinC(void* ctxt, void* args)
  {
    setUint64Args* cargs = (setUint64Args*)args;
    // Join also carries a 64-bit value from the argument block, which is passed as the handler's
    // third argument.
    m_joinCs(m_acpt, new Cltpctxt(cargs->cctxt), cargs->value);
  }

  unsafe void leaveC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_leaveCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }

  unsafe void releaseC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_releaseCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }

  unsafe void suppressC(void* ctxt, void* args)
  {
    callVoidArgs* cargs = (callVoidArgs*)args;
    m_suppressCs(m_acpt, new Cltpctxt(cargs->cctxt));
  }


  public unsafe IStrdisplayServc(
    setUint64_f<IStrdisplayAcpt> join,
    callVoid_f<IStrdisplayAcpt> leave,
    callVoid_f<IStrdisplayAcpt> release,
    callVoid_f<IStrdisplayAcpt> suppress,
    getBool_f<IStrdisplayAcpt> attachreq,
    callVoid_f<IStrdisplayAcpt> attachackn,
    callVoid_f<IStrdisplayAcpt> detach,
    callVoid_f<IStrdisplayAcpt> abort)
  {
    m_joinC = new servc_f(joinC);
    m_leaveC = new servc_f(leaveC);
    m_releaseC = new servc_f(releaseC);
    m_suppressC = new servc_f(suppressC);

    // These four handlers are stored as given, with no defaults like the attach handlers get.
    m_joinCs = join;
    m_leaveCs = leave;
    m_releaseCs = release;
    m_suppressCs = suppress;

    set(attachreq, attachackn, detach, abort);
  }

  public IStrdisplayServcC createServcC()
  {
    IStrdisplayServcC ss = new IStrdisplayServcC();

    // Each Servc wraps one dispatching delegate, so the struct holds the four inherited entries
    // and the four interface entries.
    ss.m_attachreq = new Servc(m_attachreqC);
    ss.m_attachackn = new Servc(m_attachacknC);
    ss.m_detach = new Servc(m_detachC);
    ss.m_abort = new Servc(m_abortC);
    ss.m_join = new Servc(m_joinC);
    ss.m_leave = new Servc(m_leaveC);
    ss.m_release = new Servc(m_releaseC);
    ss.m_suppress = new Servc(m_suppressC);


    return ss;
  }
}
} // namespace lanlador
