/*
 * Connects a display interface to the native lanlador library on both ends of a link. On the
 * client end, IDisplayCnct builds an IDisplayCallb whose delegates forward native notifications to
 * user handlers. It packs them into an IDisplayCallbC struct and passes that to IDisplayCnctC_new,
 * then sends join, leave, release and suppress straight to native calls. On the server end,
 * IfDisplay creates an IDisplayAcpt whose IDisplayServc turns native requests into calls on
 * IfDisplay. IfDisplay answers with join_setres or release_setres and pushes lock, info and value
 * updates to clients, reading info and value from the component through methods found by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

namespace lanlador
{

/// <summary>
/// Adds lock, info and value notifications to the base callback set. Each native callb_f ignores
/// its context pointer and calls the matching managed handler with m_cnct, so the owning connection
/// must set m_cnct before any notification can arrive.
/// </summary>
internal class IDisplayCallb: CommCallb<IDisplayCnct>
{
    /// <summary>
    /// The native-facing delegates are stored in fields so they live as long as this object, which
    /// the owning connection keeps referenced.
    /// </summary>
    private callb_f m_cbLockC;
    private callb_f m_cbInfoC;
    private callb_f m_cbValueC;
    /// <summary>
    /// These start as empty delegates, so a null argument leaves a no-op handler rather than a null
    /// call.
    /// </summary>
    private cbVoid_f<IDisplayCnct> m_cbLockCs;
    private cbVoid_f<IDisplayCnct> m_cbInfoCs;
    private cbVoid_f<IDisplayCnct> m_cbValueCs;

    /// <summary>
    /// Gives the base class the connection's own retval() for the given connection.
    /// </summary>
    protected override short retval(IDisplayCnct cnct)
    {
        return cnct.retval();
    }

    /// <summary>
    /// The forwarding delegates read m_cbLockCs and the other handler fields when they are called,
    /// not when they are created, so replacing those fields afterwards still takes effect. Base
    /// handlers go through set, and the three display handlers replace their no-op defaults only
    /// when non-null.
    /// </summary>
    public unsafe IDisplayCallb(cbVoid_f<IDisplayCnct> lck, cbVoid_f<IDisplayCnct> info, cbVoid_f<IDisplayCnct> value, cbVoid_f<IDisplayCnct> connect, cbVoid_f<IDisplayCnct> disconn, cbVoid_f<IDisplayCnct> abort, cbVoid_f<IDisplayCnct> open, cbVoid_f<IDisplayCnct> close, cbInt16_f<IDisplayCnct> respond)
    {
        m_cbLockC = new callb_f(
            delegate(void* ctxt)
            {
                m_cbLockCs(m_cnct);
            }
        );
        m_cbInfoC = new callb_f(
            delegate(void* ctxt)
            {
                m_cbInfoCs(m_cnct);
            }
        );
        m_cbValueC = new callb_f(
            delegate(void* ctxt)
            {
                m_cbValueCs(m_cnct);
            }
        );
        m_cbLockCs = new cbVoid_f<IDisplayCnct>(
            delegate(IDisplayCnct cnct)
            {
            }
        );
        m_cbInfoCs = new cbVoid_f<IDisplayCnct>(
            delegate(IDisplayCnct cnct)
            {
            }
        );
        m_cbValueCs = new cbVoid_f<IDisplayCnct>(
            delegate(IDisplayCnct cnct)
            {
            }
        );
        set(
            connect,
            disconn,
            abort,
            open,
            close,
            respond
        );
        if ( lck != null )
            m_cbLockCs = lck;
        if ( info != null )
            m_cbInfoCs = info;
        if ( value != null )
            m_cbValueCs = value;
    }

    /// <summary>
    /// Gathers nine native-facing delegates into one struct: six inherited from the base class and
    /// the lock, info and value ones made here.
    /// </summary>
    public IDisplayCallbC createCallbC()
    {
        return new IDisplayCallbC
        {
            m_cbConnect = new Callb(m_cbConnectC),
            m_cbDisconn = new Callb(m_cbDisconnC),
            m_cbAbort = new Callb(m_cbAbortC),
            m_cbOpen = new Callb(m_cbOpenC),
            m_cbClose = new Callb(m_cbCloseC),
            m_cbRespond = new Callb(m_cbRespondC),

            m_cbLock = new Callb(m_cbLockC),
            m_cbInfo = new Callb(m_cbInfoC),
            m_cbValue = new Callb(m_cbValueC)
        };
    }
}

/// <summary>
/// All entry points use cdecl. Every one except IDisplayCnctC_new takes the native connection
/// handle as self.
/// </summary>
public class IDisplayCnctC: CommCnct
{
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IDisplayCnctC_new(ref IDisplayCallbC cb);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayCnctC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int IDisplayCnctC_join(HandleRef self, ulong sctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int IDisplayCnctC_leave(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int IDisplayCnctC_release(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern int IDisplayCnctC_suppress(HandleRef self);

    /// <summary>
    /// The join result comes back as a uint lock flag. Release fills string and record objects that
    /// the caller creates and passes by handle.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayCnctC_join_readres(HandleRef self, ref uint lck);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayCnctC_release_readres(HandleRef self, HandleRef info, HandleRef value);

    /// <summary>
    /// These return handles to lock, info and value objects held inside the native connection.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IDisplayCnctC_getLock(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IDisplayCnctC_getInfo(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IDisplayCnctC_getValue(HandleRef self);
}

public class IDisplayCnct: IDisplayCnctC
{
    /// <summary>
    /// The callback object and its struct are kept as fields so the delegates given to native code
    /// stay reachable with this connection.
    /// </summary>
    private IDisplayCallb m_callb;
    private IDisplayCallbC m_callbC;
    /// <summary>
    /// Handles to the native connection's lock, info and value objects. They are read once, right
    /// after the connection is created.
    /// </summary>
    private HandleRef m_lock;
    private HandleRef m_info;
    private HandleRef m_value;

    public IDisplayCnct(cbVoid_f<IDisplayCnct> lck = null, cbVoid_f<IDisplayCnct> info = null, cbVoid_f<IDisplayCnct> value = null, cbVoid_f<IDisplayCnct> connect = null, cbVoid_f<IDisplayCnct> disconn = null, cbVoid_f<IDisplayCnct> abort = null, cbVoid_f<IDisplayCnct> open = null, cbVoid_f<IDisplayCnct> close = null, cbInt16_f<IDisplayCnct> respond = null)
    {
        // Every handler is optional. m_cnct is set before the native connection exists, so any
        // notification it raises reaches this instance.
        m_callb = new IDisplayCallb(lck, info, value, connect, disconn, abort, open, close, respond);
        m_callb.m_cnct = this;
        m_callbC = m_callb.createCallbC();
 
        m_hndl = new HandleRef(this, IDisplayCnctC_new(ref m_callbC));

        // These calls need m_hndl, so they must come after IDisplayCnctC_new.
        m_lock = new HandleRef(this, IDisplayCnctC_getLock(m_hndl));
        m_info = new HandleRef(this, IDisplayCnctC_getInfo(m_hndl));
        m_value = new HandleRef(this, IDisplayCnctC_getValue(m_hndl));
    }

    /// <summary>
    /// There is no explicit dispose, so the native connection is freed only when this object is
    /// finalized.
    /// </summary>
    ~IDisplayCnct()
    {
        IDisplayCnctC_delete(m_hndl);
    }

    /// <summary>
    /// join, leave, release and suppress each return the native int status unchanged.
    /// </summary>
    public int join(ulong sctxt)
    {
        return IDisplayCnctC_join(m_hndl, sctxt);
    }

    public int leave()
    {
        return IDisplayCnctC_leave(m_hndl);
    }

    public int release()
    {
        return IDisplayCnctC_release(m_hndl);
    }

    public int suppress()
    {
        return IDisplayCnctC_suppress(m_hndl);
    }

    /// <summary>
    /// The native code reports the lock as a uint, and any nonzero value becomes true. For example,
    /// 1 gives lck = true and 0 gives false.
    /// </summary>
    public void join_readres(ref bool lck)
    {
        uint locked = 0;

        IDisplayCnctC_join_readres(m_hndl, ref locked);

        lck = locked != 0;
    }

    /// <summary>
    /// A new native string receives the info text, which is then converted to a managed string. The
    /// value must already wrap a native record, because the native call fills that record through
    /// its handle.
    /// </summary>
    public void release_readres(ref string info, ref Mrcrd value)
    {
        Str bstr = new Str();

        IDisplayCnctC_release_readres(m_hndl, bstr.m_hndl, value.m_hndl);

        info = bstr.ToString();
    }

    /// <summary>
    /// Each call returns a new wrapper built from the cached handle.
    /// </summary>
    public IDisplayLock getLock()
    {
        return new IDisplayLock(m_lock);
    }

    public IDisplayInfo getInfo()
    {
        return new IDisplayInfo(m_info);
    }

    public IDisplayValue getValue()
    {
        return new IDisplayValue(m_value);
    }
}

/// <summary>
/// Routes native requests to managed handlers. Each servc_f casts the args pointer to that
/// request's argument struct and wraps its cctxt in a Cltpctxt. It then passes m_acpt, which
/// IDisplayAcpt sets right after construction.
/// </summary>
internal class IDisplayServc: CommServc<IDisplayAcpt>
{
    private servc_f m_joinC;
    private servc_f m_leaveC;
    private servc_f m_releaseC;
    private servc_f m_suppressC;

    private setUint64_f<IDisplayAcpt> m_joinCs;
    private callVoid_f<IDisplayAcpt> m_leaveCs;
    private callVoid_f<IDisplayAcpt> m_releaseCs;
    private callVoid_f<IDisplayAcpt> m_suppressCs;

    /// <summary>
    /// Besides the client context, join carries a 64-bit value that goes to the handler unchanged.
    /// </summary>
    private unsafe void joinC(void* ctxt, void* args)
    {
        setUint64Args* pargs = (setUint64Args*)args;

        m_joinCs(
            m_acpt, 
            new Cltpctxt(pargs->cctxt),
            pargs->value
        );
    }

    private unsafe void leaveC(void* ctxt, void* args)
    {
        callVoidArgs* pargs = (callVoidArgs*)args;

        m_leaveCs(
            m_acpt, 
            new Cltpctxt(pargs->cctxt)
        );
    }

    private unsafe void releaseC(void* ctxt, void* args)
    {
        callVoidArgs* pargs = (callVoidArgs*)args;

        m_releaseCs(
            m_acpt, 
            new Cltpctxt(pargs->cctxt)
        );
    }

    private unsafe void suppressC(void* ctxt, void* args)
    {
        callVoidArgs* pargs = (callVoidArgs*)args;

        m_suppressCs(
            m_acpt, 
            new Cltpctxt(pargs->cctxt)
        );
    }

    /// <summary>
    /// The four display handlers are stored exactly as given. The attach, detach and abort handlers
    /// are optional and are passed to the base set.
    /// </summary>
    public unsafe IDisplayServc(
        setUint64_f<IDisplayAcpt> join, 
        callVoid_f<IDisplayAcpt> leave, 
        callVoid_f<IDisplayAcpt> release, 
        callVoid_f<IDisplayAcpt> suppress,
        getBool_f<IDisplayAcpt> attachreq = null,
        callVoid_f<IDisplayAcpt> attachackn = null,
        callVoid_f<IDisplayAcpt> detach = null,
        callVoid_f<IDisplayAcpt> abort = null
    )
    {
        m_joinC = new servc_f(joinC);
        m_leaveC = new servc_f(leaveC);
        m_releaseC = new servc_f(releaseC);
        m_suppressC = new servc_f(suppressC);

        m_joinCs = join;
        m_leaveCs = leave;
        m_releaseCs = release;
        m_suppressCs = suppress;

        set(
            attachreq,
            attachackn,
            detach,
            abort
        );
    }

    /// <summary>
    /// Combines the four base service delegates with the four display ones into the struct handed
    /// to IDisplayAcptC_new.
    /// </summary>
    public IDisplayServcC createServcC()
    {
        return new IDisplayServcC
        {
            m_attachreq = new Servc(m_attachreqC),
            m_attachackn = new Servc(m_attachacknC),
            m_detach = new Servc(m_detachC),
            m_abort = new Servc(m_abortC),

            m_join = new Servc(m_joinC),
            m_leave = new Servc(m_leaveC),
            m_release = new Servc(m_releaseC),
            m_suppress = new Servc(m_suppressC)
        };
    }
}

/// <summary>
/// For a given client context, setLock, setInfo and setValue load a result object, and cbLock,
/// cbInfo and cbValue send the matching notification. IfDisplay always calls the set function
/// before the cb function.
/// </summary>
public class IDisplayAcptC: CommAcpt
{
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IDisplayAcptC_new(ref IDisplayServcC sv, HandleRef que);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IDisplayAcptC_cbLock(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IDisplayAcptC_cbInfo(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IDisplayAcptC_cbValue(HandleRef self, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_join_setres(HandleRef self, IntPtr cctxt, uint res);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_release_setres(HandleRef self, IntPtr cctxt, HandleRef info, HandleRef value);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_setLock(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_setInfo(HandleRef self, HandleRef res, IntPtr cctxt);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IDisplayAcptC_setValue(HandleRef self, HandleRef res, IntPtr cctxt);
}

public class IDisplayAcpt: IDisplayAcptC
{
    /// <summary>
    /// The service object and its struct are held as fields so the delegates given to native code
    /// live as long as this acceptor.
    /// </summary>
    private IDisplayServc m_servc;

    private IDisplayServcC m_servcC;

    public IDisplayAcpt(
        Commque que, 
        setUint64_f<IDisplayAcpt> join, 
        callVoid_f<IDisplayAcpt> leave, 
        callVoid_f<IDisplayAcpt> release, 
        callVoid_f<IDisplayAcpt> suppress,
        getBool_f<IDisplayAcpt> attachreq = null,
        callVoid_f<IDisplayAcpt> attachackn = null,
        callVoid_f<IDisplayAcpt> detach = null,
        callVoid_f<IDisplayAcpt> abort = null
    )
    {
        // m_acpt is pointed at this instance before the native acceptor exists, so every
        // dispatched request carries it.
        m_servc = new IDisplayServc(
            join, leave, release, suppress, 
            attachreq, attachackn, detach, abort
        );
        m_servc.m_acpt = this;
        m_servcC = m_servc.createServcC();

        // Binds the native acceptor to the given queue through the queue's handle.
        m_hndl = new HandleRef(this, IDisplayAcptC_new(ref m_servcC, que.m_hndl));
    }

    ~IDisplayAcpt()
    {
        IDisplayAcptC_delete(m_hndl);
    }

    /// <summary>
    /// The uint status returned by the native notification calls is discarded.
    /// </summary>
    public void cbLock(Cltpctxt cctxt)
    {
        IDisplayAcptC_cbLock(m_hndl, cctxt);
    }

    public void cbInfo(Cltpctxt cctxt)
    {
        IDisplayAcptC_cbInfo(m_hndl, cctxt);
    }

    public void cbValue(Cltpctxt cctxt)
    {
        IDisplayAcptC_cbValue(m_hndl, cctxt);
    }

    /// <summary>
    /// The bool is sent to native code as 1 for true or 0 for false.
    /// </summary>
    public void join_setres(Cltpctxt cctxt, bool res)
    {
        IDisplayAcptC_join_setres(m_hndl, cctxt, (res)? 1U : 0U);
    }

    /// <summary>
    /// The info text is copied into a new native string object for this call.
    /// </summary>
    public void release_setres(Cltpctxt cctxt, String info, Mrcrd value)
    {
        Str bstr = new Str(info);

        IDisplayAcptC_release_setres(m_hndl, cctxt, bstr.m_hndl, value.m_hndl);
    }

    public void setLock(IDisplayLock res, Cltpctxt cctxt)
    {
        IDisplayAcptC_setLock(m_hndl, res.m_hndl, cctxt);
    }

    public void setInfo(IDisplayInfo res, Cltpctxt cctxt)
    {
        IDisplayAcptC_setInfo(m_hndl, res.m_hndl, cctxt);
    }

    public void setValue(IDisplayValue res, Cltpctxt cctxt)
    {
        IDisplayAcptC_setValue(m_hndl, res.m_hndl, cctxt);
    }
}

/// <summary>
/// Server-side display interface that ties an IDisplayAcpt to a component and its queue.
/// </summary>
public class IfDisplay: IfBase<IDisplayAcpt, IfDisplay>
{
    /// <summary>
    /// These are public component methods named pfx + "_getInfo" and pfx + "_getValue"; for
    /// example, pfx "disp" gives "disp_getInfo". Each is invoked with this interface as its only
    /// argument, and its result is cast to String or Mrcrd.
    /// </summary>
    private MethodInfo m_getInfo;
    private MethodInfo m_getValue;

    public IfDisplay(
        String pfx, 
        ToolComp comp,
        IfHandler onAbort = null,
        IfHandler onFirstClt = null,
        IfHandler onLastClt = null,
        IfHandler onFirstSubscr = null,
        IfHandler onLastSubscr = null
    ) : base(comp, onAbort, onFirstClt, onLastClt, onFirstSubscr, onLastSubscr)
    {
        Type tp; 

        // No attach-acknowledge handler is supplied. The other requests all go to this interface's
        // own methods.
        m_acpt = new IDisplayAcpt(
            comp.getQueue(),
            new setUint64_f<IDisplayAcpt>(this.join), 
            new callVoid_f<IDisplayAcpt>(this.leave), 
            new callVoid_f<IDisplayAcpt>(this.release), 
            new callVoid_f<IDisplayAcpt>(this.suppress),
            new getBool_f<IDisplayAcpt>(this.attachreq),
            null,
            new callVoid_f<IDisplayAcpt>(this.detach),
            new callVoid_f<IDisplayAcpt>(this.abort)
        );
        tp = comp.GetType();
        m_getInfo = tp.GetMethod(pfx + "_getInfo");
        m_getValue = tp.GetMethod(pfx + "_getValue");
    }

    /// <summary>
    /// Does nothing when the interface is closed or no client has released. Otherwise it reads the
    /// info once, fills one IDisplayInfo, and sends it to every released client, setting the result
    /// before each notification.
    /// </summary>
    public void cbInfo()
    {
        if ( (!isopen()) || (m_released.Count == 0) )
            return;

        IDisplayInfo pvl = new IDisplayInfo();

        String info = (String)m_getInfo.Invoke(m_comp, new Object[] {this});
        pvl.setData(info);

        foreach ( PfRep pfrep in m_released )
        {
            m_acpt.setInfo(pvl, pfrep);
            m_acpt.cbInfo(pfrep);
        }
    }

    /// <summary>
    /// Works the same way as cbInfo, but sends the component's current Mrcrd value to released
    /// clients.
    /// </summary>
    public void cbValue()
    {
        if ( (!isopen()) || (m_released.Count == 0) )
            return;

        IDisplayValue pvl = new IDisplayValue();

        Mrcrd value = (Mrcrd)m_getValue.Invoke(m_comp, new Object[] {this});
        pvl.setData(value);

        foreach ( PfRep pfrep in m_released )
        {
            m_acpt.setValue(pvl, pfrep);
            m_acpt.cbValue(pfrep);
        }
    }

    protected override IfDisplay ToIact()
    {
        return this;
    }

    /// <summary>
    /// Answers a join with the current m_locked flag.
    /// </summary>
    protected override void join_setres(Cltpctxt cctxt)
    {
        m_acpt.join_setres(cctxt, m_locked);
    }

    /// <summary>
    /// Both the info and the value are read from the component when the reply is built, so the
    /// client gets their state at release time.
    /// </summary>
    protected override void release_setres(Cltpctxt cctxt)
    {
        String info = (String)m_getInfo.Invoke(m_comp, new Object[] {this});
        Mrcrd value = (Mrcrd)m_getValue.Invoke(m_comp, new Object[] {this});

        m_acpt.release_setres(cctxt, info, value);
    }

    /// <summary>
    /// Lock changes go to every entry in m_pfreps, not only released clients. One IDisplayLock
    /// carrying val is reused for all of them.
    /// </summary>
    protected override void cbLock(bool val)
    {
        IDisplayLock pvl = new IDisplayLock();
        pvl.setState(val);

        foreach ( KeyValuePair<long,PfRep> pfrep in m_pfreps )
        {
            m_acpt.setLock(pvl, pfrep.Value);
            m_acpt.cbLock(pfrep.Value);
        }
    }
}

}
