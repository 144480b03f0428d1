/*
 * The acceptor side of the activator interface. The constructor wraps the join, leave and activate
 * delegates, plus the optional attach, detach and abort ones, in an IActivatorServc. It builds the
 * native service table from that object and passes the table by reference, with the queue handle,
 * to the native constructor. The finalizer deletes the native acceptor. cbLock, join_setres and
 * setLock forward to native code, each converting a client context to IntPtr.
 */
using System.Runtime.InteropServices ;
namespace lanlador {
public class IActivatorAcptC : CommAcpt {
[DllImport ("lanlador.dll", EntryPoint = "IActivatorAcptC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr IActivatorAcptC_new (ref IActivatorServcC sv, HandleRef que) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorAcptC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IActivatorAcptC_delete (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorAcptC_cbLock", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint IActivatorAcptC_cbLock (HandleRef self,System.IntPtr cctxt) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorAcptC_join_setres", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IActivatorAcptC_join_setres (HandleRef self,System.IntPtr cctxt,uint res) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorAcptC_setLock", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IActivatorAcptC_setLock (HandleRef self,HandleRef res,System.IntPtr cctxt) ;
}
public class IActivatorAcpt : IActivatorAcptC {
public IActivatorAcpt (Commque que,setUint64_f<IActivatorAcpt> join,callVoid_f<IActivatorAcpt> leave,callVoid_f<IActivatorAcpt> activate,getBool_f<IActivatorAcpt> attachreq=null,callVoid_f<IActivatorAcpt> attachackn=null,callVoid_f<IActivatorAcpt> detach=null,callVoid_f<IActivatorAcpt> abort=null) {
m_servc = new IActivatorServc(join,leave,activate,attachreq,attachackn,detach,abort) ;
// The back-reference must be set before native code can call in, because the service callbacks
// pass m_acpt as the acceptor argument to the user delegates.
m_servc.m_acpt = this ;
// The table holds function pointers made from delegates that m_servc owns; it must be built after
// m_servc is fully set up.
m_servcC = m_servc.createServcC() ;
// que must not be null, because its handle is read here.
m_hndl = new HandleRef(this,IActivatorAcptC_new(ref m_servcC,que.m_hndl)) ;
}
~IActivatorAcpt () {
IActivatorAcptC_delete(m_hndl) ;
}
public void cbLock (Cltpctxt cctxt) {
IActivatorAcptC_cbLock(m_hndl,(System.IntPtr)(cctxt)) ;
}
public void join_setres (Cltpctxt cctxt,bool res) {
// The bool is sent to native code as 1 or 0.
IActivatorAcptC_join_setres(m_hndl,(System.IntPtr)(cctxt),(uint)(res ? 1 : 0)) ;
}
public void setLock (IActivatorLock res,Cltpctxt cctxt) {
IActivatorAcptC_setLock(m_hndl,res.m_hndl,(System.IntPtr)(cctxt)) ;
}
/// <summary>
/// These fields keep the delegate owner and its table reachable for the acceptor's lifetime,
/// because a function pointer from a delegate does not keep that delegate alive.
/// </summary>
private IActivatorServc m_servc ;
private IActivatorServcC m_servcC ;
}
} ;
