/*
 * Declares the cdecl, ANSI entry points of lanlador.dll behind a native list browser connection;
 * every call except _new takes the native object as a HandleRef. Nine request calls, among them
 * join, release and the two queries, return an int, and matching _readres calls take
 * caller-supplied handles for their results. Five getters return raw pointers for the lock, list,
 * state, value and cursor data.
 */
using System; using System.Runtime.InteropServices; using System.Text;
namespace lanlador {
public class IListbrowserCnctC	: CommCnct {
	/// <summary>
	/// Takes the callback struct by reference and returns a pointer to the new native connection,
	/// which _delete later releases.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_new(ref IListbrowserCallbC cb);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCnctC_delete(HandleRef self);
	/// <summary>
	/// Returns a raw pointer; nothing in this class wraps or frees it.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getValuedef", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getValuedef(HandleRef self);
	/// <summary>
	/// sctxt is passed as an unsigned 64-bit value, and join_readres reads the lock result into a
	/// uint passed by reference.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_join", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_join(HandleRef self, ulong sctxt);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_leave", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_leave(HandleRef self);
	/// <summary>
	/// release is paired with release_readres, which takes item list and cursor handles.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_release", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_release(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_suppress", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_suppress(HandleRef self, uint clr);
	/// <summary>
	/// select takes a single item handle, while selectall takes only a uint mode.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_select", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_select(HandleRef self, HandleRef itm);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_selectall", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_selectall(HandleRef self, uint mode);
	/// <summary>
	/// The cursor value crosses as a handle, not as a position string.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_update_cursor", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_update_cursor(HandleRef self, HandleRef val);
	/// <summary>
	/// query_state and query_value both take item and field handles, and query_value also takes a
	/// table; the matching _readres call receives the result through a qryres handle.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_query_state", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_query_state(HandleRef self, HandleRef items, HandleRef fields);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_query_value", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern int IListbrowserCnctC_query_value(HandleRef self, HandleRef items, HandleRef tbl, HandleRef fields);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_join_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCnctC_join_readres(HandleRef self, ref uint lck);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_release_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCnctC_release_readres(HandleRef self, HandleRef itemlist, HandleRef cursor);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_query_state_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCnctC_query_state_readres(HandleRef self, HandleRef qryres);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_query_value_readres", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern void IListbrowserCnctC_query_value_readres(HandleRef self, HandleRef qryres);
	/// <summary>
	/// These five getters return untyped IntPtr values and leave any wrapping to the caller.
	/// </summary>
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getLock", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getLock(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getList", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getList(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getState", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getState(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getValue", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getValue(HandleRef self);
	[DllImport("lanlador.dll", EntryPoint="IListbrowserCnctC_getCursor", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
	protected static extern IntPtr IListbrowserCnctC_getCursor(HandleRef self);
	/// <summary>
	/// Creates no native object and stores no handle of its own.
	/// </summary>
	public
	IListbrowserCnctC() { }
}
} // namespace lanlador
