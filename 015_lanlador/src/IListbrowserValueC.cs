/*
 * Manages a native value object through m_hndl, allocated by _new when the default constructor
 * runs and released by _delete in the finalizer. From a HandleRef it builds its own native value
 * and copies across only the items from p through a temporary Mstr, so it never takes ownership of
 * p.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserValueC {
	/// <summary>
	/// Keeps this wrapper reachable during native calls that receive the handle.
	/// </summary>
	internal HandleRef	m_hndl;
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserValueC_new();
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserValueC_delete(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserValueC_clear(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserValueC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern uint IListbrowserValueC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_getItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserValueC_getItems(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserValueC_setItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserValueC_setItems(HandleRef self, HandleRef val);
	protected
	IListbrowserValueC(HandleRef p) : this() {
		Mstr	Mstr_0		= new Mstr();
		IListbrowserValueC_getItems(p, Mstr_0.m_hndl);
		IListbrowserValueC_setItems(m_hndl, Mstr_0.m_hndl);
	}
	protected
	IListbrowserValueC() {
		m_hndl	= new HandleRef(this, IListbrowserValueC_new());
	}
	/// <summary>
	/// Deletes the native value only when the wrapper is finalized.
	/// </summary>
	~IListbrowserValueC() { IListbrowserValueC_delete(m_hndl); }
}
} // namespace lanlador
