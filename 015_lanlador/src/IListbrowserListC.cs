/*
 * Owns one native list object through m_hndl, created by _new in the default constructor and freed
 * by _delete in the finalizer. Building from a HandleRef copies only the item list from p into a
 * new native object through a temporary Mstr, and leaves p to whoever owns it.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserListC {
	/// <summary>
	/// Ties the native pointer to this wrapper so the wrapper stays reachable during each P/Invoke
	/// call.
	/// </summary>
	internal HandleRef	m_hndl;
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserListC_new();
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserListC_delete(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserListC_clear(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserListC_copy(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern uint IListbrowserListC_equal(HandleRef self, HandleRef o);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_getItemlist", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserListC_getItemlist(HandleRef self, HandleRef buf);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserListC_setItemlist", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserListC_setItemlist(HandleRef self, HandleRef val);
	protected
	IListbrowserListC(HandleRef p) : this() {
		Mstr	Mstr_0		= new Mstr();
		IListbrowserListC_getItemlist(p, Mstr_0.m_hndl);
		IListbrowserListC_setItemlist(m_hndl, Mstr_0.m_hndl);
	}
	protected
	IListbrowserListC() {
		m_hndl	= new HandleRef(this, IListbrowserListC_new());
	}
	/// <summary>
	/// Frees the native list once the collector finalizes the wrapper.
	/// </summary>
	~IListbrowserListC() { IListbrowserListC_delete(m_hndl); }
}
} // namespace lanlador
