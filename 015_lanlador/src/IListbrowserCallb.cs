/*
 * Turns managed list browser handlers into callbacks that native code can call with a context
 * pointer, and each callback forwards to a managed handler together with the connection in m_cnct.
 * The constructor builds five pointer-taking forwarders and gives every managed handler slot a
 * no-op default. It then hands the other six handlers to set, and replaces the defaults with
 * whichever of the five browser handlers are non-null. createCallbC packages all eleven forwarders
 * into an IListbrowserCallbC.
 */
using System; using System.Runtime.InteropServices; using System.Text;
namespace lanlador {
internal class IListbrowserCallb	: CommCallb<IListbrowserCnct> {
	private callb_f m_cbLockC, m_cbListC, m_cbStateC, m_cbValueC, m_cbCursorC;
	protected override short retval(IListbrowserCnct cnct) { return cnct.retval(); }

	private cbVoid_f<IListbrowserCnct> m_cbLockCs, m_cbListCs, m_cbStateCs, m_cbValueCs, m_cbCursorCs;
	public unsafe IListbrowserCallb(cbVoid_f<IListbrowserCnct> lck, cbVoid_f<IListbrowserCnct> list, cbVoid_f<IListbrowserCnct> state, cbVoid_f<IListbrowserCnct> value, cbVoid_f<IListbrowserCnct> cursor, cbVoid_f<IListbrowserCnct> connect, cbVoid_f<IListbrowserCnct> disconn, cbVoid_f<IListbrowserCnct> abort, cbVoid_f<IListbrowserCnct> open, cbVoid_f<IListbrowserCnct> close, cbInt16_f<IListbrowserCnct> respond) {
		// Each forwarder ignores ctxt and reads its handler field only when invoked, so the
		// handlers assigned later in the constructor still take effect.
		m_cbLockC	= delegate(void* ctxt) { m_cbLockCs(m_cnct); };
		m_cbListC	= delegate(void* ctxt) { m_cbListCs(m_cnct); };
		m_cbStateC	= delegate(void* ctxt) { m_cbStateCs(m_cnct); };
		m_cbValueC	= delegate(void* ctxt) { m_cbValueCs(m_cnct); };
		m_cbCursorC	= delegate(void* ctxt) { m_cbCursorCs(m_cnct); };

		m_cbLockCs	= delegate(IListbrowserCnct cnct) { };
		m_cbListCs	= delegate(IListbrowserCnct cnct) { };
		m_cbStateCs	= delegate(IListbrowserCnct cnct) { };
		m_cbValueCs	= delegate(IListbrowserCnct cnct) { };
		m_cbCursorCs	= delegate(IListbrowserCnct cnct) { };
		set(connect, disconn, abort, open, close, respond);
		if (lck != null)	m_cbLockCs	= lck;
		if (list != null)	m_cbListCs	= list;
		if (state != null)	m_cbStateCs	= state;
		if (value != null)	m_cbValueCs	= value;
		if (cursor != null)	m_cbCursorCs	= cursor;
	}
	/// <summary>
	/// Each call builds a new struct, with fresh Callb wrappers around the same forwarders held in
	/// this object's fields.
	/// </summary>
	public IListbrowserCallbC createCallbC() { return new IListbrowserCallbC{ m_cbConnect = new Callb(m_cbConnectC), m_cbDisconn = new Callb(m_cbDisconnC), m_cbAbort = new Callb(m_cbAbortC), m_cbOpen = new Callb(m_cbOpenC), m_cbClose = new Callb(m_cbCloseC), m_cbRespond = new Callb(m_cbRespondC), m_cbLock = new Callb(m_cbLockC), m_cbList = new Callb(m_cbListC), m_cbState = new Callb(m_cbStateC), m_cbValue = new Callb(m_cbValueC), m_cbCursor = new Callb(m_cbCursorC) }; }
}
} // namespace lanlador
