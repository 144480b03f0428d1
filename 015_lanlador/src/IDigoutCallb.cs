/*
 * Builds the callback set for an IDigoutCnct connection. The constructor passes the connect,
 * disconnect, abort, open, close and respond handlers to the base set() and adds a separate state
 * handler. createCallbC wraps each stored C-level delegate in a Callb and packs them into one
 * IDigoutCallbC.
 */
namespace lanlador
{
//-----------------------------------------------------------------------------
// IDigoutCallb

internal class IDigoutCallb : CommCallb<IDigoutCnct>
{
    public unsafe IDigoutCallb( cbBool_f<IDigoutCnct> state,
                                cbVoid_f<IDigoutCnct> connect,
                                cbVoid_f<IDigoutCnct> disconn,
                                cbVoid_f<IDigoutCnct> abort,
                                cbVoid_f<IDigoutCnct> open,
                                cbVoid_f<IDigoutCnct> close,
                                cbInt16_f<IDigoutCnct> respond)
    {

        // The context argument is ignored: the state is read from m_cnct at call time and passed
        // with the connection to m_cbStateCs.
        m_cbStateC = (ctxt) => {
            m_cbStateCs(m_cnct, m_cnct.getState());
        };

        // Starts as a no-op, so a null state argument still leaves a callable handler; it is
        // replaced only when one is given.
        m_cbStateCs= (cnct, val) => {};
        set( connect, disconn, abort, open, close, respond);

        if( state != null) m_cbStateCs = state;
    }

    protected override short retval(IDigoutCnct cnct) { return cnct.retval(); }
    private callb_f m_cbStateC;
    private cbBool_f<IDigoutCnct> m_cbStateCs;

    public IDigoutCallbC createCallbC()
    {
        return new IDigoutCallbC()
        {
            m_cbConnect = new Callb(m_cbConnectC),
            m_cbDisconn = new Callb(m_cbDisconnC),
            m_cbAbort = new Callb(m_cbAbortC),
            m_cbOpen = new Callb(m_cbOpenC),
            m_cbClose = new Callb(m_cbCloseC),
            m_cbRespond = new Callb(m_cbRespondC),
            m_cbState = new Callb(m_cbStateC)
        };
    }
}
}
