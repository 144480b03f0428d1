/*
 * Owns a native lock object that holds one bool state. Every constructor path runs the
 * parameterless base constructor, so each wrapper creates its own native object, and the finalizer
 * deletes only that object. The internal constructor copies just the state from another native
 * lock into the new object and keeps no reference to the source handle. The public methods convert
 * between bool and the native uint state, and equal and copy work on another wrapper's handle.
 */
using System.Runtime.InteropServices ;
namespace lanlador {
public class IListbrowserLockC {
internal HandleRef m_hndl ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern System.IntPtr IListbrowserLockC_new () ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IListbrowserLockC_delete (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_clear", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IListbrowserLockC_clear (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_copy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IListbrowserLockC_copy (HandleRef self,HandleRef o) ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_equal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint IListbrowserLockC_equal (HandleRef self,HandleRef o) ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_getState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IListbrowserLockC_getState (HandleRef self,ref uint buf) ;
[DllImport ("lanlador.dll", EntryPoint = "IListbrowserLockC_setState", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void IListbrowserLockC_setState (HandleRef self,uint val) ;
/// <summary>
/// The this() call runs first, so m_hndl already holds a new native object before the state is
/// written into it.
/// </summary>
protected IListbrowserLockC (HandleRef p) : this() {
uint state = 0 ;
// Only the state value is read from p; p is not stored, so its native object is never deleted
// here.
IListbrowserLockC_getState(p,ref state) ;
IListbrowserLockC_setState(m_hndl,state) ;
}
protected IListbrowserLockC () {
m_hndl = new HandleRef(this,IListbrowserLockC_new()) ;
}
~IListbrowserLockC () {
IListbrowserLockC_delete(m_hndl) ;
}
}
public class IListbrowserLock : IListbrowserLockC {
internal IListbrowserLock (HandleRef p) : base(p) {
}
public IListbrowserLock () {
}
/// <summary>
/// The implicit base constructor creates a new native object before copy overwrites its contents
/// with o's. o must not be null.
/// </summary>
public IListbrowserLock (IListbrowserLock o) {
copy(o) ;
}
public void clear () {
IListbrowserLockC_clear(m_hndl) ;
}
public bool equal (IListbrowserLock o) {
// o must not be null, because its handle is passed to native code.
return !(IListbrowserLockC_equal(m_hndl,o.m_hndl)==0) ;
}
public void copy (IListbrowserLock o) {
IListbrowserLockC_copy(m_hndl,o.m_hndl) ;
}
public bool getState () {
uint state = 0 ;
IListbrowserLockC_getState(m_hndl,ref state) ;
// Any nonzero native state reads as true.
return !(state==0) ;
}
public void setState (bool val) {
// The bool is stored in native code as 1 or 0.
IListbrowserLockC_setState(m_hndl,(uint)(val ? 1 : 0)) ;
}
}
} ;
