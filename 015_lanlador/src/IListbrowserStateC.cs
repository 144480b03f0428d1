/*
 * Holds a native state object in m_hndl for the wrapper's lifetime, created by _new in the default
 * constructor and deleted by _delete in the finalizer. The HandleRef constructor allocates a
 * separate native state and copies only its items from p through a temporary Mstr, so p is read
 * but never adopted or freed.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserStateC {
	/// <summary>
	/// HandleRef keeps the wrapper from being finalized while a native call that uses its pointer
	/// is still running.
	/// </summary>
	internal HandleRef	m_hndl;
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserStateC_new();
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserStateC_delete(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserStateC_clear(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserStateC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern uint IListbrowserStateC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_getItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserStateC_getItems(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserStateC_setItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserStateC_setItems(HandleRef self, HandleRef val);
	protected
	IListbrowserStateC(HandleRef p) : this() {
		Mstr	Mstr_0		= new Mstr();
		IListbrowserStateC_getItems(p, Mstr_0.m_hndl);
		IListbrowserStateC_setItems(m_hndl, Mstr_0.m_hndl);
	}
	protected
	IListbrowserStateC() {
		m_hndl	= new HandleRef(this, IListbrowserStateC_new());
	}
	/// <summary>
	/// Native deletion waits for the wrapper to be finalized.
	/// </summary>
	~IListbrowserStateC() { IListbrowserStateC_delete(m_hndl); }
}
} // namespace lanlador
