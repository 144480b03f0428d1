/*
 * Binds a component to a pointer acceptor. It finds the component's public method named pfx
 * followed by "_onDeliver", creates an IPointerAcpt on the component's queue, and registers its
 * own handlers with it. deliver calls that method with this adapter, the client record and the
 * value. It then responds at once unless the record is marked deferred, and any exception is
 * printed to the console. cbLock sends one lock state to every client record.
 */
using System ;
using System.Reflection ;

namespace lanlador {
public class IfPost : IfBase<IPointerAcpt,IfPost> {
public IfPost (string pfx, ToolComp comp, IfHandler onAbort=null, IfHandler onFirstClt=null, IfHandler onLastClt=null) : base(comp,onAbort,onFirstClt,onLastClt,null,null) {
Type ctype = comp.GetType() ;
// GetMethod(string) finds only public methods, and it returns null if none matches; the later
// Invoke then throws inside deliver's try block.
m_onDeliver = ctype.GetMethod(pfx+"_onDeliver") ;
m_acpt = new IPointerAcpt(comp.getQueue(),join,leave,deliver,attachreq,null,detach,abort) ;
}
protected override IfPost ToIact () {
return this ;
}
protected override void join_setres (Cltpctxt cctxt) {
m_acpt.join_setres(cctxt,m_locked) ;
}
protected override void cbLock (bool val) {
IPointerLock lck = new IPointerLock() ;
lck.setState(val) ;
// Each entry's Value is a client context. setLock comes before cbLock for each entry.
foreach (var rep in m_pfreps) {
m_acpt.setLock(lck,rep.Value) ;
m_acpt.cbLock(rep.Value) ;
}
}
private void deliver (IPointerAcpt acpt, Cltpctxt cctxt, string val) {
try {
PfRep rep = findPfRep(cctxt) ;
object[] args = new object[] { this,rep,val } ;
m_onDeliver.Invoke(m_comp,args) ;
// When the record is deferred, no response is sent here and m_error is left as it was.
if (!rep.m_deferred) {
acpt.respond(cctxt,rep.retval()) ;
rep.m_error = false ;
}
}
catch (Exception ex) {
Console.WriteLine("{0}.deliver(): Exception occured {1}",m_acpt.getName(),ex) ;
}
}
MethodInfo m_onDeliver ;
}
} ;
