using System; using System.Runtime.CompilerServices; using System.Runtime.InteropServices;
namespace lanlador {
/// <summary>
/// Public wrapper over a native value object: clear, equal and copy act on the native objects,
/// getItems returns a new Mstr, and setItems passes the caller's Mstr handle.
/// </summary>
public class IListbrowserValue : IListbrowserValueC {
	internal
	IListbrowserValue(HandleRef p) : base(p) { }
	public
	IListbrowserValue() { }
	public
	IListbrowserValue(IListbrowserValue o) { copy(o); }
	public void	clear() { IListbrowserValueC_clear(m_hndl); }
	/// <summary>
	/// Any nonzero native result counts as equal; a null o throws before the native call is made.
	/// </summary>
	public bool	equal(IListbrowserValue o) { return IListbrowserValueC_equal(m_hndl, o.m_hndl) != 0; }
	public void	copy(IListbrowserValue o) { IListbrowserValueC_copy(m_hndl, o.m_hndl); }
	public Mstr		getItems() {
		Mstr	Mstr_0		= new Mstr();
		IListbrowserValueC_getItems(m_hndl, Mstr_0.m_hndl);
		return Mstr_0;
	}
	public void		setItems(Mstr val) { IListbrowserValueC_setItems(m_hndl, val.m_hndl); }
}
} // namespace lanlador
