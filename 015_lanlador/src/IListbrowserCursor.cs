/*
 * Public wrapper over a native cursor: clear, equal and copy act on the native objects, and the
 * position crosses as a string through a temporary Str.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserCursor : IListbrowserCursorC {
	internal
	IListbrowserCursor(HandleRef p) : base(p) { }
	public
	IListbrowserCursor() { }
	/// <summary>
	/// The base constructor first allocates a separate native cursor, which copy then fills from o.
	/// </summary>
	public
	IListbrowserCursor(IListbrowserCursor o) { copy(o); }
	public void	clear() { IListbrowserCursorC_clear(m_hndl); }
	public bool	equal(IListbrowserCursor o) { return IListbrowserCursorC_equal(m_hndl, o.m_hndl) != 0; }
	public void	copy(IListbrowserCursor o) { IListbrowserCursorC_copy(m_hndl, o.m_hndl); }
	public string	getPos() {
		Str	Str_0		= new Str();
		IListbrowserCursorC_getPos(m_hndl, Str_0.m_hndl);
		return Str_0.ToString();
	}
	public void		setPos(string val) { Str Str_1 = new Str(val); IListbrowserCursorC_setPos(m_hndl, Str_1.m_hndl); }
}
} // namespace lanlador
