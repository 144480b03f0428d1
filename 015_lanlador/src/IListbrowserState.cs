using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
/// <summary>
/// Public wrapper over a native state object that exposes clear, equal, copy and its items as an
/// Mstr; the copy constructor fills a freshly allocated native state from o.
/// </summary>
public class IListbrowserState : IListbrowserStateC {
	internal
	IListbrowserState(HandleRef p) : base(p) { }
	public
	IListbrowserState() { }
	public
	IListbrowserState(IListbrowserState o) { copy(o); }
	public void	clear() { IListbrowserStateC_clear(m_hndl); }
	public bool	equal(IListbrowserState o) { return IListbrowserStateC_equal(m_hndl, o.m_hndl) != 0; }
	public void	copy(IListbrowserState o) { IListbrowserStateC_copy(m_hndl, o.m_hndl); }
	public Mstr		getItems() {
		Mstr	Mstr_1		= new Mstr();
		IListbrowserStateC_getItems(m_hndl, Mstr_1.m_hndl);
		return Mstr_1;
	}
	/// <summary>
	/// Passes the caller's Mstr handle directly to the native setter.
	/// </summary>
	public void		setItems(Mstr val) { IListbrowserStateC_setItems(m_hndl, val.m_hndl); }
}
} // namespace lanlador
