/*
 * Serves a component's string value and string info to subscribed clients as a label. The
 * constructor builds the acceptor on the component's queue and wires in the base class's handlers.
 * It also looks up two public getter methods on the component by name prefix. cbInfo and cbValue
 * fetch fresh text through those getters and push it to every released client. Lock changes go to
 * every registered client instead.
 */
using System;
using System.Collections.Generic;

//------------------------------------------------------------------------------

namespace lanlador {
//------------------------------------------------------------------------------

public class IfLabel : IfBase<IStrdisplayAcpt, IfLabel> {

    /// <summary>
    /// Both getters are resolved once, in the constructor. Each is invoked with this label as its
    /// only argument and must return a string.
    /// </summary>
    System.Reflection.MethodInfo    m_getInfo;
    System.Reflection.MethodInfo    m_getValue;

    public IfLabel(string pfx, ToolComp comp, IfHandler onAbort = null, IfHandler onFirstClt = null, IfHandler onLastClt = null, IfHandler onFirstSubscr = null, IfHandler onLastSubscr = null) :
        base(comp, onAbort, onFirstClt, onLastClt, onFirstSubscr, onLastSubscr) {

        m_acpt = new IStrdisplayAcpt(comp.getQueue(), this.join, this.leave, this.release, this.suppress, 
            this.attachreq, null, this.detach, this.abort);

        Type tp = comp.GetType();

        // GetMethod by name alone finds only public methods. The component must therefore declare,
        // for example, pfx "title" as public title_getInfo.
        m_getInfo = tp.GetMethod(pfx + "_getInfo");
        m_getValue = tp.GetMethod(pfx + "_getValue");
    }

    public void cbInfo() {
        if (!isopen()) return;
        // With no released clients there is nothing to send, so the getter is not called at all.
        if (m_released.Count == 0) return;

        IStrdisplayInfo info = new IStrdisplayInfo();
        string val = (string)m_getInfo.Invoke(m_comp, new object[] { this });
        info.setData(val);

        // One info object is built and reused for each client. The data is set before the callback
        // fires, for each client in turn.
        foreach (PfRep rep in m_released) {
            m_acpt.setInfo(info, rep);
            m_acpt.cbInfo(rep);
        }
    }

    public void cbValue() {
        if (!isopen()) return;
        if (m_released.Count == 0) return;

        IStrdisplayValue value = new IStrdisplayValue();
        string val = (string)m_getValue.Invoke(m_comp, new object[] { this });
        value.setData(val);

        foreach (PfRep rep in m_released) {
            m_acpt.setValue(value, rep);
            m_acpt.cbValue(rep);
        }
    }

    // protected -- overrides

    protected override IfLabel               ToIact()          { return this; }
    protected override void                  join_setres(Cltpctxt cctxt) { m_acpt.join_setres(cctxt, m_locked); }

    /// <summary>
    /// Supplies the current info and value together to a client as it is released, so the client
    /// starts with both strings.
    /// </summary>
    protected override void                 release_setres(Cltpctxt cctxt) {
        string info = (string)m_getInfo.Invoke(m_comp, new object[] { this });
        string value = (string)m_getValue.Invoke(m_comp, new object[] { this });
        m_acpt.release_setres(cctxt, info, value);
    }

    protected override void cbLock(bool val) {
        IStrdisplayLock newval = new IStrdisplayLock();
        newval.setState(val);

        // Unlike cbInfo and cbValue, the lock state goes to every registered client, not only to
        // released ones.
        foreach (KeyValuePair<long, PfRep> rep in m_pfreps) {
            m_acpt.setLock(newval, rep.Value);
            m_acpt.cbLock(rep.Value);
        }
    }
}

//------------------------------------------------------------------------------

}

//------------------------------------------------------------------------------
