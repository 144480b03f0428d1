/*
 * Connects a tool component to two interface acceptors: IfSheet to an ISheetAcpt and IfInput to an
 * IStrfillinAcpt. Each constructor gives its acceptor delegates for client requests and then looks
 * up component methods by name, pfx plus a fixed suffix. A client request finds the PfRep for the
 * calling context, invokes the matching component method, and sends a response at once unless that
 * method marked the PfRep deferred. The cb methods take current data from component getters and
 * push it to every released PfRep. release_setres sends a client the full current data in one
 * response.
 */
namespace lanlador {
using System;
using System.Reflection;

//-----------------------------------------------------------------------------

public class IfSheet : IfBase<ISheetAcpt,IfSheet>
{
    /// <summary>
    /// pfx selects the component's methods, e.g. pfx "sheet1" makes getItemlist resolve to a public
    /// method named "sheet1_getItemlist" on the component's type.
    /// </summary>
    public IfSheet(string pfx, ToolComp comp, IfBase<ISheetAcpt,IfSheet>.IfHandler onAbort=null,
                                              IfBase<ISheetAcpt,IfSheet>.IfHandler onFirstClt=null,
                                              IfBase<ISheetAcpt,IfSheet>.IfHandler onLastClt=null,
                                              IfBase<ISheetAcpt,IfSheet>.IfHandler onFirstSubscr=null,
                                              IfBase<ISheetAcpt,IfSheet>.IfHandler onLastSubscr=null) : base(comp, onAbort,onFirstClt,onLastClt,onFirstSubscr,onLastSubscr)
    {
        // The acceptor runs on the component's queue; each request delegate below is one of this
        // class's private handlers.
        m_acpt = new ISheetAcpt(
            comp.getQueue(),
            new getMstrpair_f<ISheetAcpt>(getValuedef),
            new setUint64_f<ISheetAcpt>(join),
            new callVoid_f<ISheetAcpt>(leave),
            new callVoid_f<ISheetAcpt>(release),
            new callVoid_f<ISheetAcpt>(suppress),
            new setString_f<ISheetAcpt>(select),
            new setBool_f<ISheetAcpt>(selectall),
            new setMrcrd_f<ISheetAcpt>(update_value),
            new ISheetAcpt.query_state_f(query_state),
            new ISheetAcpt.query_value_f(query_value),
            attachreq, null,
            detach,
            abort);

        // Getters are later invoked with this as their only argument, handlers with this, the
        // PfRep and the request data, so the component methods must accept those arguments.
        var ct = comp.GetType();
        m_getValuedef  = ct.GetMethod(pfx+"_getValuedef");
        m_getItemlist  = ct.GetMethod(pfx+"_getItemlist");
        m_getSize      = ct.GetMethod(pfx+"_getSize");
        m_getShift     = ct.GetMethod(pfx+"_getShift");
        m_getCylwidth  = ct.GetMethod(pfx+"_getCylwidth");
        m_onSelect     = ct.GetMethod(pfx+"_onSelect");
        m_onSelectAll  = ct.GetMethod(pfx+"_onSelectAll");
        m_onUpdateValue= ct.GetMethod(pfx+"_onUpdateValue");
        m_onQueryState = ct.GetMethod(pfx+"_onQueryState");
        m_onQueryValue = ct.GetMethod(pfx+"_onQueryValue");
    }

    /// <summary>
    /// Does nothing while the interface is closed or no PfRep is released; otherwise the item list
    /// is fetched once and sent to every released PfRep.
    /// </summary>
    public void cbList()
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var list = new ISheetList();
        var itm = (Mstr)m_getItemlist.Invoke( m_comp, new object[]{this});

        list.setItemlist( itm);

        // For each PfRep the data is set on the acceptor first and then the callback fires, so the
        // callback carries that PfRep's data.
        foreach( PfRep pfr in m_released) {
            m_acpt.setList( list, pfr);
            m_acpt.cbList( pfr);
        }
    }

    /// <summary>
    /// Same pattern as cbList, but the items come from the caller rather than from a component
    /// getter.
    /// </summary>
    public void cbState( Mstr items)
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var state = new ISheetState();

        state.setItems(items);

        foreach( PfRep pfr in m_released) {
            m_acpt.setState( state, pfr);
            m_acpt.cbState( pfr);
        }
    }

    public void cbValue( Mstr items)
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var value = new ISheetValue();

        value.setItems(items);

        foreach( PfRep pfr in m_released) {
            m_acpt.setValue( value, pfr);
            m_acpt.cbValue( pfr);
        }
    }

    /// <summary>
    /// The size comes from the component as a Dpnt and is cast directly, so the getter must return
    /// that type.
    /// </summary>
    public void cbSize()
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var size = new ISheetSize();
        var dpnt = (Dpnt)m_getSize.Invoke( m_comp, new object[]{this});

        size.setData( dpnt);

        foreach( PfRep pfr in m_released) {
            m_acpt.setSize( size, pfr);
            m_acpt.cbSize( pfr);
        }
    }

    public void cbShift()
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var shift = new ISheetShift();
        var dist = (double)m_getShift.Invoke( m_comp, new object[]{this});

        shift.setData( dist);

        foreach( PfRep pfr in m_released) {
            m_acpt.setShift( shift, pfr);
            m_acpt.cbShift( pfr);
        }
    }


    /// <summary>
    /// Results are applied only when pfr is not null and belongs to this interface; anything else
    /// is ignored without a response.
    /// </summary>
    public void QueryStateResult(PfRep pfr, Mrcrd res)
    {
        if( pfr != null && pfr.m_iact == this)
            m_acpt.query_state_setres( pfr, res);
    }

    public void QueryValueResult(PfRep pfr, Mrcrd res)
    {
        if( pfr != null && pfr.m_iact == this)
            m_acpt.query_value_setres( pfr, res);
    }


    protected override IfSheet ToIact() { return this; }

    /// <summary>
    /// The join response carries the current lock state.
    /// </summary>
    protected override void join_setres( Cltpctxt cctxt)
    {
        m_acpt.join_setres( cctxt, m_locked);
    }

    /// <summary>
    /// Calls four component getters, for item list, size, shift and cylinder width, before
    /// answering, so the client receives all of them at release.
    /// </summary>
    protected override void release_setres( Cltpctxt cctxt)
    {
        var mpr = (Mstr)    m_getItemlist.Invoke( m_comp, new object[]{this});
        var dpnt = (Dpnt)   m_getSize.Invoke( m_comp, new object[]{this});
        var shift = (double)m_getShift.Invoke( m_comp, new object[]{this});
        var cylw = (double) m_getCylwidth.Invoke( m_comp, new object[]{this});

        m_acpt.release_setres( cctxt, mpr, dpnt, shift, cylw);
    }

    /// <summary>
    /// Unlike the other cb methods, this goes to every entry in m_pfreps, not only the released
    /// ones.
    /// </summary>
    protected override void cbLock( bool val)
    {
        var state = new ISheetLock();

        state.setState(val);

        foreach( var x in m_pfreps) {
            m_acpt.setLock( state, x.Value);
            m_acpt.cbLock(x.Value);
        }
    }

    /// <summary>
    /// On any exception the error is logged and an empty Mstrpair is returned, so the acceptor
    /// always gets a value.
    /// </summary>
    private Mstrpair getValuedef(ISheetAcpt acpt, Cltpctxt cctxt)
    {
        try {
            return (Mstrpair)m_getValuedef.Invoke( m_comp, new object[]{this});
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.getValuedef(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
        return new Mstrpair();
    }

    /// <summary>
    /// The handler may set pfr.m_deferred to hold the response back; otherwise pfr.retval() is sent
    /// at once and m_error cleared. An exception, including one thrown inside the handler and
    /// surfaced by Invoke, is logged and no response is sent here.
    /// </summary>
    private void select(ISheetAcpt acpt, Cltpctxt cctxt, string itm)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, itm};

            m_onSelect.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.select(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    private void selectall(ISheetAcpt acpt, Cltpctxt cctxt, bool mode)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, mode};

            m_onSelectAll.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.selectall(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    /// <summary>
    /// The new value record goes to the component as is; answering follows the same deferred rule
    /// as select.
    /// </summary>
    private void update_value(ISheetAcpt acpt, Cltpctxt cctxt, Mrcrd data)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, data};

            m_onUpdateValue.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.update_cursor(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    /// <summary>
    /// The items and fields describe what is asked for; a deferred handler can supply the record
    /// later through QueryStateResult.
    /// </summary>
    private void query_state(ISheetAcpt acpt, Cltpctxt cctxt,
        Mstr items,
        Rcrddscr fields)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, items, fields};

            m_onQueryState.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.query_state(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    /// <summary>
    /// Counterpart of query_state for values; deferred results come back through QueryValueResult.
    /// </summary>
    private void query_value(ISheetAcpt acpt, Cltpctxt cctxt,
        Mstr items,
        Rcrddscr fields)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, items, fields};

            m_onQueryValue.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.query_value(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    /// <summary>
    /// Each field holds the lookup result from the constructor and is not checked again before
    /// Invoke.
    /// </summary>
    private MethodInfo m_getValuedef;
    private MethodInfo m_getItemlist;
    private MethodInfo m_getSize;
    private MethodInfo m_getShift;
    private MethodInfo m_getCylwidth;
    private MethodInfo m_onSelect;
    private MethodInfo m_onSelectAll;
    private MethodInfo m_onUpdateValue;
    private MethodInfo m_onQueryState;
    private MethodInfo m_onQueryValue;
}

//-----------------------------------------------------------------------------

public class IfInput : IfBase<IStrfillinAcpt,IfInput>
{
    /// <summary>
    /// String fill-in counterpart of IfSheet, built on three component methods: pfx_getInfo,
    /// pfx_getValue and pfx_onUpdate.
    /// </summary>
    public IfInput(string pfx, ToolComp comp, IfBase<IStrfillinAcpt,IfInput>.IfHandler onAbort=null,
                                              IfBase<IStrfillinAcpt,IfInput>.IfHandler onFirstClt=null,
                                              IfBase<IStrfillinAcpt,IfInput>.IfHandler onLastClt=null,
                                              IfBase<IStrfillinAcpt,IfInput>.IfHandler onFirstSubscr=null,
                                              IfBase<IStrfillinAcpt,IfInput>.IfHandler onLastSubscr=null) : base(comp, onAbort,onFirstClt,onLastClt,onFirstSubscr,onLastSubscr)
    {
        m_acpt = new IStrfillinAcpt(
            comp.getQueue(),
            new setUint64_f<IStrfillinAcpt>(join),
            new callVoid_f<IStrfillinAcpt>(leave),
            new callVoid_f<IStrfillinAcpt>(release),
            new callVoid_f<IStrfillinAcpt>(suppress),
            new setString_f<IStrfillinAcpt>(update),
            attachreq, null,
            detach,
            abort);

        var ct = comp.GetType();
        m_getInfo   = ct.GetMethod(pfx+"_getInfo");
        m_getValue  = ct.GetMethod(pfx+"_getValue");
        m_onUpdate  = ct.GetMethod(pfx+"_onUpdate");
    }

    /// <summary>
    /// Sends the component's current info text to every released PfRep, skipping the work while
    /// closed or with none released.
    /// </summary>
    public void cbInfo()
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var info = new IStrfillinInfo();
        var val  = (string)m_getInfo.Invoke( m_comp, new object[]{this});

        info.setData( val);

        foreach( PfRep pfr in m_released) {
            m_acpt.setInfo( info, pfr);
            m_acpt.cbInfo( pfr);
        }
    }

    public void cbValue()
    {
        if( !isopen() || m_released.Count == 0)
            return;

        var value = new IStrfillinValue();
        var val  = (string)m_getValue.Invoke( m_comp, new object[]{this});

        value.setData( val);

        foreach( PfRep pfr in m_released) {
            m_acpt.setValue( value, pfr);
            m_acpt.cbValue( pfr);
        }
    }

    protected override IfInput ToIact() { return this; }

    protected override void join_setres( Cltpctxt cctxt)
    {
        m_acpt.join_setres( cctxt, m_locked);
    }

    /// <summary>
    /// A newly released client gets both the info text and the current value in its response.
    /// </summary>
    protected override void release_setres( Cltpctxt cctxt)
    {
        var info = (string)m_getInfo.Invoke( m_comp, new object[]{this});
        var value= (string)m_getValue.Invoke( m_comp, new object[]{this});

        m_acpt.release_setres( cctxt, info, value);
    }

    /// <summary>
    /// Lock state goes to all PfReps, released or not, as in IfSheet.
    /// </summary>
    protected override void cbLock( bool val)
    {
        var state = new IStrfillinLock();

        state.setState(val);

        foreach( var x in m_pfreps) {
            m_acpt.setLock( state, x.Value);
            m_acpt.cbLock(x.Value);
        }
    }

    /// <summary>
    /// Passes the new string to the component; the response follows the same deferred rule as
    /// IfSheet's requests.
    /// </summary>
    private void update(IStrfillinAcpt acpt, Cltpctxt cctxt, string val)
    {
        try {
            var pfr = findPfRep(cctxt);
            var args = new object[]{ this, pfr, val};

            m_onUpdate.Invoke( m_comp, args);

            if( !pfr.m_deferred) {
                acpt.respond( cctxt, pfr.retval());
                pfr.m_error = false;
            }
        }
        catch( Exception ex) {
            Console.WriteLine("{0}.update(): Exception occured {1}",
                m_acpt.getName(), ex);
        }
    }

    private MethodInfo m_getInfo;
    private MethodInfo m_getValue;
    private MethodInfo m_onUpdate;
}
}
