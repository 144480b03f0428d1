/*
 * Routes native service calls to managed delegates for one acceptor. The constructor saves its own
 * joinC, leaveC and activateC methods as servc_f delegates and keeps the user delegates apart.
 * createServcC turns each delegate into a function pointer in a Servc entry. When native code
 * calls an entry, the handler reads the argument struct, wraps its client context in a Cltpctxt
 * and calls the user delegate with m_acpt.
 */
namespace lanlador {
internal class IActivatorServc : CommServc<IActivatorAcpt> {
public unsafe IActivatorServc (setUint64_f<IActivatorAcpt> join, callVoid_f<IActivatorAcpt> leave, callVoid_f<IActivatorAcpt> activate, getBool_f<IActivatorAcpt> attachreq, callVoid_f<IActivatorAcpt> attachackn, callVoid_f<IActivatorAcpt> detach, callVoid_f<IActivatorAcpt> abort) {
// Storing these bound delegates in fields keeps them alive, so the function pointers handed out by
// createServcC stay valid.
m_joinC = joinC ;
m_leaveC = leaveC ;
m_activateC = activateC ;
m_joinCs = join ;
m_leaveCs = leave ;
m_activateCs = activate ;
set(attachreq,attachackn,detach,abort) ;
}
public IActivatorServcC createServcC () {
// Each call builds a new table, but the pointers come from the same stored delegates.
IActivatorServcC sv = new IActivatorServcC() ;
sv.m_attachreq = new Servc(m_attachreqC) ;
sv.m_attachackn = new Servc(m_attachacknC) ;
sv.m_detach = new Servc(m_detachC) ;
sv.m_abort = new Servc(m_abortC) ;
sv.m_join = new Servc(m_joinC) ;
sv.m_leave = new Servc(m_leaveC) ;
sv.m_activate = new Servc(m_activateC) ;
return sv ;
}
private unsafe void joinC (void* ctxt, void* args) {
// The args pointer must point to a setUint64Args struct, and ctxt is not used.
setUint64Args* cargs = (setUint64Args*)(args) ;
m_joinCs.Invoke(m_acpt,new Cltpctxt((*cargs).cctxt),(*cargs).value) ;
}
private unsafe void leaveC (void* ctxt, void* args) {
callVoidArgs* cargs = (callVoidArgs*)(args) ;
m_leaveCs.Invoke(m_acpt,new Cltpctxt((*cargs).cctxt)) ;
}
private unsafe void activateC (void* ctxt, void* args) {
callVoidArgs* cargs = (callVoidArgs*)(args) ;
m_activateCs.Invoke(m_acpt,new Cltpctxt((*cargs).cctxt)) ;
}
private servc_f m_joinC ;
private servc_f m_leaveC ;
private servc_f m_activateC ;
private setUint64_f<IActivatorAcpt> m_joinCs ;
private callVoid_f<IActivatorAcpt> m_leaveCs ;
private callVoid_f<IActivatorAcpt> m_activateCs ;
}
} ;
