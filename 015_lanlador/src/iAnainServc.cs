using System;
using System.Runtime.InteropServices;

namespace lanlador {

///The service context of the acceptor
///
///In the C# wrapper all callback functions are declared as methods of this class. 
internal class IAnainServc : CommServc<IAnainAcpt> {
  servc_f m_getValueC;
  getDouble_f<IAnainAcpt> m_getValueCs;

  unsafe void getValueC(void* ctxt, void* args) {
    // args points to a native getDoubleArgs block, and the result is written into its ret slot.
    getDoubleArgs *ar = (getDoubleArgs*)args;
    double val = m_getValueCs(m_acpt, new Cltpctxt((*ar).cctxt));
    (*ar).ret[0] = val;
  }

  public unsafe IAnainServc(getDouble_f<IAnainAcpt> getValue, getBool_f<IAnainAcpt> attachreq, callVoid_f<IAnainAcpt> attachackn, callVoid_f<IAnainAcpt> detach, callVoid_f<IAnainAcpt> abort) {
    // The delegate is stored in a field so it outlives the native service that calls it.
    m_getValueC = new servc_f(getValueC);
    m_getValueCs = getValue;
    @set(attachreq, attachackn, detach, abort);
  }
  
  public IAnainServcC createServcC() { return new IAnainServcC() { m_attachreq = new Servc(m_attachreqC), m_attachackn = new Servc(m_attachacknC), 
        m_detach = new Servc(m_detachC), m_abort = new Servc(m_abortC), m_getValue = new Servc(m_getValueC) };
  }

};


/// **Low-level interface.**
/// 
///Native entry points of the acceptor (service side).
public class IAnainAcptC : CommAcpt {
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IAnainAcptC_new(ref IAnainServcC sv, HandleRef que);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IAnainAcptC_delete(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern UInt32 IAnainAcptC_cbValue(HandleRef self, IntPtr cctxt);
}


/// **Public interface.**
/// 
///Service does not have an opaque structure and we have to define lower and higher interfaces separately.
public class IAnainAcpt : IAnainAcptC {
  /// <summary>
  /// These fields keep the service delegates reachable for the acceptor's lifetime.
  /// </summary>
  IAnainServc m_servc;     //dynamic service context - we implement it internally!
  IAnainServcC m_servcC;   

  public IAnainAcpt(Commque que, getDouble_f<IAnainAcpt> getValue, getBool_f<IAnainAcpt> attachreq=null,callVoid_f<IAnainAcpt> attachackn=null, callVoid_f<IAnainAcpt> detach=null, callVoid_f<IAnainAcpt> abort=null) {
    m_servc = new IAnainServc(getValue, attachreq, attachackn, detach, abort);    // internal callback structure
    // This must be set before the native acceptor exists, because service calls pass m_acpt.
    m_servc.m_acpt = this; // cntx is a class instance but not a pointer
    m_servcC = m_servc.createServcC();                               // native service structure with all fields we need
    m_hndl = new HandleRef(this, IAnainAcptC_new(ref m_servcC, que.m_hndl));
  }
  
  
  ///The native acceptor is deleted here
  ~IAnainAcpt() { IAnainAcptC_delete(m_hndl); }

  /// <summary>
  /// A null client context is passed, and the native status is ignored.
  /// </summary>
  public void cbValue() { IAnainAcptC_cbValue(m_hndl, CommAcpt.NULL); }
}

}; //namespace lanlador
