/*
 * Public wrapper over a native item list object; clear, equal and copy act on the native objects,
 * and the copy constructor copies into a newly allocated native list.
 */
using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
public class IListbrowserList : IListbrowserListC {
	internal
	IListbrowserList(HandleRef p) : base(p) { }
	public
	IListbrowserList() { }
	public
	IListbrowserList(IListbrowserList o) { copy(o); }
	public void	clear() { IListbrowserListC_clear(m_hndl); }
	public bool	equal(IListbrowserList o) { return IListbrowserListC_equal(m_hndl, o.m_hndl) != 0; }
	public void	copy(IListbrowserList o) { IListbrowserListC_copy(m_hndl, o.m_hndl); }
	/// <summary>
	/// Returns a new Mstr that the native call has filled.
	/// </summary>
	public Mstr		getItemlist() {
		Mstr	Mstr_0		= new Mstr();
		IListbrowserListC_getItemlist(m_hndl, Mstr_0.m_hndl);
		return Mstr_0;
	}
	public void		setItemlist(Mstr val) { IListbrowserListC_setItemlist(m_hndl, val.m_hndl); }
}
} // namespace lanlador
