/*
 * Wraps a native queue behind a managed class. CommqueC declares the native entry points and holds
 * the handle, and Commque exposes them. run and halt return the same instance so calls can be
 * chained, and empty and isrunning map the native uint result to bool. Commque objects are made
 * only from an existing native pointer, and neither class has a finalizer, so a Commque never
 * deletes the native queue.
 */
using System.Runtime.InteropServices ;
namespace lanlador {
public class CommqueC {
/// <summary>
/// Built with this wrapper as its owner, so the wrapper stays reachable while a native call that
/// uses the handle is running.
/// </summary>
internal HandleRef m_hndl ;
[DllImport ("lanlador.dll", EntryPoint = "CommqueC_run", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void CommqueC_run (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "CommqueC_halt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern void CommqueC_halt (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "CommqueC_empty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint CommqueC_empty (HandleRef self) ;
[DllImport ("lanlador.dll", EntryPoint = "CommqueC_isrunning", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
protected static extern uint CommqueC_isrunning (HandleRef self) ;
protected CommqueC (System.IntPtr p) {
m_hndl = new HandleRef(this,p) ;
}
protected CommqueC () {
}
}
public class Commque : CommqueC {
internal Commque (System.IntPtr p) : base(p) {
}
/// <summary>
/// Private and leaves m_hndl at its default, so outside code can get a Commque only through the
/// internal pointer constructor.
/// </summary>
Commque () {
}
public Commque run () {
CommqueC_run(m_hndl) ;
return this ;
}
public Commque halt () {
CommqueC_halt(m_hndl) ;
return this ;
}
public bool empty () {
// Any nonzero native result counts as true, e.g. 2 gives true and 0 gives false.
return !(CommqueC_empty(m_hndl)==0) ;
}
public bool isrunning () {
return !(CommqueC_isrunning(m_hndl)==0) ;
}
}
} ;
