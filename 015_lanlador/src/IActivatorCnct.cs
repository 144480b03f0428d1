/*
 * The connector side of the activator interface. The constructor wraps up to seven optional
 * callbacks in an IActivatorCallb and builds the native callback table. It then creates the native
 * connector and reads its lock handle once, which getLock reuses later. join, leave and activate
 * return the native int status unchanged, and join_readres turns the native uint result into a
 * bool. The finalizer deletes the native connector.
 */
using System.Runtime.InteropServices ;
namespace lanlador {
public class IActivatorCnctC : CommCnct {
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr IActivatorCnctC_new (ref IActivatorCallbC cb) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IActivatorCnctC_delete (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_join", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern int IActivatorCnctC_join (HandleRef self,ulong sctxt) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_leave", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern int IActivatorCnctC_leave (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_activate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern int IActivatorCnctC_activate (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_join_readres", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IActivatorCnctC_join_readres (HandleRef self,ref uint lck) ;
[DllImport ("lanlador.dll", EntryPoint = "IActivatorCnctC_getLock", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr IActivatorCnctC_getLock (HandleRef self) ;
}
public class IActivatorCnct : IActivatorCnctC {
/// <summary>
/// Every callback is optional and defaults to null, so a connector can be made with no arguments.
/// </summary>
public IActivatorCnct (cbVoid_f<IActivatorCnct> lck=null,cbVoid_f<IActivatorCnct> connect=null,cbVoid_f<IActivatorCnct> disconn=null,cbVoid_f<IActivatorCnct> abort=null,cbVoid_f<IActivatorCnct> open=null,cbVoid_f<IActivatorCnct> close=null,cbInt16_f<IActivatorCnct> respond=null) {
m_callb = new IActivatorCallb(lck,connect,disconn,abort,open,close,respond) ;
// Set before the table is built, so the callbacks already hold this connector when native code
// first calls them.
m_callb.m_cnct = this ;
m_callbC = m_callb.createCallbC() ;
m_hndl = new HandleRef(this,IActivatorCnctC_new(ref m_callbC)) ;
// Can run only after m_hndl exists, because the lock is read from the native connector just
// created.
m_lock = new HandleRef(this,IActivatorCnctC_getLock(m_hndl)) ;
}
~IActivatorCnct () {
IActivatorCnctC_delete(m_hndl) ;
}
public int join (ulong sctxt) {
return IActivatorCnctC_join(m_hndl,sctxt) ;
}
public int leave () {
return IActivatorCnctC_leave(m_hndl) ;
}
public int activate () {
return IActivatorCnctC_activate(m_hndl) ;
}
public void join_readres (ref bool lck) {
// Starts at 0 because a ref argument must be assigned; if native code writes nothing, lck ends up
// false.
uint locked = 0 ;
IActivatorCnctC_join_readres(m_hndl,ref locked) ;
lck = !(locked==0) ;
}
public IActivatorLock getLock () {
// Each call returns a new IActivatorLock made from the same stored lock handle.
return new IActivatorLock(m_lock) ;
}
/// <summary>
/// Held in fields so the callback delegates and their table stay reachable for as long as native
/// code may call them.
/// </summary>
private IActivatorCallb m_callb ;
private IActivatorCallbC m_callbC ;
private HandleRef m_lock ;
}
} ;
