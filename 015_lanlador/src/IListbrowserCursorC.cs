/*
 * Owns one native cursor through m_hndl: the default constructor allocates it with _new and the
 * finalizer frees it with _delete. The HandleRef constructor makes its own native cursor and
 * copies only the position from p through a temporary Str, so the wrapper never deletes p.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserCursorC {
	/// <summary>
	/// HandleRef keeps this wrapper alive for the length of each native call, so the finalizer
	/// cannot delete the cursor while a call is running.
	/// </summary>
	internal HandleRef	m_hndl;
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCursorC_new();
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCursorC_delete(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCursorC_clear(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCursorC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern uint IListbrowserCursorC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_getPos", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCursorC_getPos(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCursorC_setPos", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCursorC_setPos(HandleRef self, HandleRef val);
	protected
	IListbrowserCursorC(HandleRef p) : this() {
		Str	Str_0		= new Str();
		IListbrowserCursorC_getPos(p, Str_0.m_hndl);
		IListbrowserCursorC_setPos(m_hndl, Str_0.m_hndl);
	}
	protected
	IListbrowserCursorC() {
		m_hndl	= new HandleRef(this, IListbrowserCursorC_new());
	}
	/// <summary>
	/// Native memory is released only when the garbage collector finalizes the wrapper.
	/// </summary>
	~IListbrowserCursorC() { IListbrowserCursorC_delete(m_hndl); }
}
} // namespace lanlador
