/*
 * Wraps the native lanlador library's image-display interface and a string-fill-in lock value for
 * .NET through P/Invoke. Each value class owns one native object, which it creates when
 * constructed and deletes in its finalizer. On the client side, IImgdisplayCnct builds an
 * IImgdisplayCallb, links it back to itself and hands the resulting callback table to the native
 * connection; native events then run back through the callback's forwarding methods into the
 * user's delegates. On the server side, IImgdisplayAcpt builds an IImgdisplayServc table in the
 * same way; native requests are decoded from raw argument pointers and passed to handlers along
 * with the acceptor and a client context. Handlers answer through the acceptor's *_setres and set*
 * methods.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

/// <summary>
/// Holds one image in a native value object reached through m_hndl; the HandleRef ties that pointer
/// to this wrapper so the wrapper stays alive during each native call.
/// </summary>
public class IImgdisplayValueC {
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_new")]
	protected static extern IntPtr IImgdisplayValueC_new();

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_delete")]
	protected static extern void IImgdisplayValueC_delete(HandleRef self);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_clear")]
	protected static extern void IImgdisplayValueC_clear(HandleRef self);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_copy")]
	protected static extern void IImgdisplayValueC_copy(HandleRef self, HandleRef o);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_equal")]
	protected static extern uint IImgdisplayValueC_equal(HandleRef self, HandleRef o);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_getData")]
	protected static extern void IImgdisplayValueC_getData(HandleRef self, HandleRef buf);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayValueC_setData")]
	protected static extern void IImgdisplayValueC_setData(HandleRef self,HandleRef val);

    /// <summary>
    /// Set once by the parameterless constructor and used by every instance method; the finalizer
    /// releases the native object it points to.
    /// </summary>
    internal HandleRef m_hndl;

    /// <summary>
    /// Does not take ownership of p or wrap it. It first allocates its own native object through
    /// this(), then moves p's image into it through a temporary Image using getData followed by
    /// setData, so later changes to this wrapper go to its own native object and not to p's.
    /// </summary>
    protected IImgdisplayValueC(HandleRef p)
        : this()
    {
        Image data = new Image();
        IImgdisplayValueC_getData(p, data.m_hndl);
        IImgdisplayValueC_setData(m_hndl, data.m_hndl);
    }
    protected IImgdisplayValueC() { m_hndl = new HandleRef(this, IImgdisplayValueC_new()); }
    /// <summary>
    /// Frees the native object when the wrapper is collected, so the native object lives exactly as
    /// long as this managed instance.
    /// </summary>
    ~IImgdisplayValueC() { IImgdisplayValueC_delete(m_hndl); }
}

public class IImgdisplayValue : IImgdisplayValueC
{
    internal IImgdisplayValue(HandleRef p) : base(p) { }
    public IImgdisplayValue() : base() { }
    /// <summary>
    /// Runs the base parameterless constructor before the body, so a native object already exists
    /// when copy fills it from o.
    /// </summary>
    public IImgdisplayValue(IImgdisplayValue o) { copy(o); }

    public void clear() { IImgdisplayValueC_clear(m_hndl); }
    /// <summary>
    /// The native call reports equality as a uint, and any nonzero value counts as equal.
    /// </summary>
    public bool equal(IImgdisplayValue o) { uint r = IImgdisplayValueC_equal(m_hndl, o.m_hndl); return r != 0; }
    public void copy(IImgdisplayValue o) { IImgdisplayValueC_copy(m_hndl, o.m_hndl); }

    /// <summary>
    /// Returns a new Image on every call. The native getData writes into that Image's handle, so
    /// callers never get a reference that is shared with this value.
    /// </summary>
    public Image getData() { Image data = new Image(); IImgdisplayValueC_getData(m_hndl, data.m_hndl); return data; }
    public void setData(Image val) { IImgdisplayValueC_setData(m_hndl, val.m_hndl); }
}

/// <summary>
/// Connects native client-side events to managed delegates. The lock, info and value notifications
/// are handled here, and the connection-level events are passed to the base through set.
/// </summary>
internal class IImgdisplayCallb : CommCallb<IImgdisplayCnct>
{
    /// <summary>
    /// Holding the delegates in fields keeps them reachable as long as this object is, which any
    /// native callback pointer made from them relies on.
    /// </summary>
    private callb_f m_cbLockC;
    private callb_f m_cbInfoC;
    private callb_f m_cbValueC;

    /// <summary>
    /// These are the user handlers that the C-side methods forward to. They are never null after
    /// construction.
    /// </summary>
    private cbVoid_f<IImgdisplayCnct> m_cbLockCs;
    private cbVoid_f<IImgdisplayCnct> m_cbInfoCs;
    private cbVoid_f<IImgdisplayCnct> m_cbValueCs;

    public unsafe IImgdisplayCallb(cbVoid_f<IImgdisplayCnct> lck, cbVoid_f<IImgdisplayCnct> info, cbVoid_f<IImgdisplayCnct> value,
        cbVoid_f<IImgdisplayCnct> connect, cbVoid_f<IImgdisplayCnct> disconn, cbVoid_f<IImgdisplayCnct> abort,
        cbVoid_f<IImgdisplayCnct> open, cbVoid_f<IImgdisplayCnct> close, cbInt16_f<IImgdisplayCnct> respond)
    {
        m_cbLockC = cbLockC;
        m_cbInfoC = cbInfoC;
        m_cbValueC = cbValueC;

        // No-op defaults, so a null argument leaves a handler that does nothing instead of a null
        // delegate being invoked when the native side fires the event.
        m_cbLockCs = (IImgdisplayCnct cnct) => { };
        m_cbInfoCs = (IImgdisplayCnct cnct) => { };
        m_cbValueCs = (IImgdisplayCnct cnct) => { };

        set(connect, disconn, abort, open, close, respond);
        // Only non-null arguments replace the defaults. For example, passing info alone leaves
        // lock and value as no-ops.
        if (lck != null) m_cbLockCs = lck;
        if (info != null) m_cbInfoCs = info;
        if (value != null) m_cbValueCs = value;
    }

    /// <summary>
    /// Packs all nine delegates into the struct that IImgdisplayCnct passes by reference to
    /// IImgdisplayCnctC_new. The first six come from the base class, and lock, info and value come
    /// from this class.
    /// </summary>
    public IImgdisplayCallbC createCallbC()
    {
        IImgdisplayCallbC c = new IImgdisplayCallbC();
        c.m_cbConnect = new Callb(m_cbConnectC);
        c.m_cbDisconn = new Callb(m_cbDisconnC);
        c.m_cbAbort = new Callb(m_cbAbortC);
        c.m_cbOpen = new Callb(m_cbOpenC);
        c.m_cbClose = new Callb(m_cbCloseC);
        c.m_cbRespond = new Callb(m_cbRespondC);
        c.m_cbLock = new Callb(m_cbLockC);
        c.m_cbInfo = new Callb(m_cbInfoC);
        c.m_cbValue = new Callb(m_cbValueC);
        return c;
    }

    /// <summary>
    /// The native context pointer is ignored, and the event goes to m_cnct instead, so m_cnct must
    /// be set before the native side can fire any callback.
    /// </summary>
    private unsafe void cbLockC(void* ctxt) { m_cbLockCs(m_cnct); }
    private unsafe void cbInfoC(void* ctxt) { m_cbInfoCs(m_cnct); }
    private unsafe void cbValueC(void* ctxt) { m_cbValueCs(m_cnct); }

    /// <summary>
    /// Supplies the value returned to the native respond callback by asking the connection for it.
    /// </summary>
    protected override Int16 retval(IImgdisplayCnct cnct) { return cnct.retval(); }
}

/// <summary>
/// Declares the native entry points for a client connection. IImgdisplayCnct adds the managed
/// behaviour on top of them.
/// </summary>
public class IImgdisplayCnctC : CommCnct
{
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_new")]
		protected static extern IntPtr IImgdisplayCnctC_new(ref IImgdisplayCallbC cb);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_delete")]
		protected static extern void IImgdisplayCnctC_delete(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_join")]
		protected static extern Int32 IImgdisplayCnctC_join(HandleRef self, UInt64 sctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_leave")]
		protected static extern Int32 IImgdisplayCnctC_leave(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_release")]
		protected static extern Int32 IImgdisplayCnctC_release(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_suppress")]
		protected static extern Int32 IImgdisplayCnctC_suppress(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_join_readres")]
		protected static extern void IImgdisplayCnctC_join_readres(HandleRef self, ref uint lck);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_release_readres")]
		protected static extern void IImgdisplayCnctC_release_readres(HandleRef self, HandleRef info, HandleRef value);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_getLock")]
		protected static extern IntPtr IImgdisplayCnctC_getLock(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_getInfo")]
		protected static extern IntPtr IImgdisplayCnctC_getInfo(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayCnctC_getValue")]
		protected static extern IntPtr IImgdisplayCnctC_getValue(HandleRef self);
}
/// <summary>
/// A client connection for the image-display interface. It owns the native connection object, and
/// its callbacks are routed through m_callb.
/// </summary>
public class IImgdisplayCnct : IImgdisplayCnctC
{
    public IImgdisplayCnct(
        cbVoid_f<IImgdisplayCnct> lck = null, cbVoid_f<IImgdisplayCnct> info = null, cbVoid_f<IImgdisplayCnct> value = null,
        cbVoid_f<IImgdisplayCnct> connect = null, cbVoid_f<IImgdisplayCnct> disconn = null, cbVoid_f<IImgdisplayCnct> abort = null,
        cbVoid_f<IImgdisplayCnct> open = null, cbVoid_f<IImgdisplayCnct> close = null, cbInt16_f<IImgdisplayCnct> respond = null)
        : base()
    {
        // The order matters here. The callback object is built first, m_cnct is pointed at this
        // connection before the callback table exists, and only then is the table passed to the
        // native constructor, so any callback from that point on finds a valid connection.
        m_callb = new IImgdisplayCallb(lck, info, value, connect, disconn, abort, open, close, respond);
        m_callb.m_cnct = this;
        m_callbC = m_callb.createCallbC();
        // m_callbC is a field passed by ref, so the table handed to native code belongs to this
        // connection and lives as long as it does.
        m_hndl = new HandleRef(this,IImgdisplayCnctC_new(ref m_callbC));
        // These three pointers come from the native connection, not from separate allocations. The
        // getters below copy out of them, and this class deletes nothing but m_hndl.
        m_lock = new HandleRef(this, IImgdisplayCnctC_getLock(m_hndl));
        m_info = new HandleRef(this, IImgdisplayCnctC_getInfo(m_hndl));
        m_value = new HandleRef(this, IImgdisplayCnctC_getValue(m_hndl));
    }
    ~IImgdisplayCnct() { IImgdisplayCnctC_delete(m_hndl); }

	/// <summary>
	/// These return the native status code unchanged.
	/// </summary>
	public Int32 join(UInt64 sctxt) { return IImgdisplayCnctC_join(m_hndl, sctxt); }
	public Int32 leave() { return IImgdisplayCnctC_leave(m_hndl); }
	public Int32 release() { return IImgdisplayCnctC_release(m_hndl); }
	public Int32 suppress() { return IImgdisplayCnctC_suppress(m_hndl); }

	/// <summary>
	/// Converts the native uint into a bool, where any nonzero value means locked.
	/// </summary>
	public void join_readres(ref bool lck)
    {
        UInt32 a_lck = 0;
        IImgdisplayCnctC_join_readres(m_hndl, ref a_lck);
        lck = a_lck != 0;
    }
    /// <summary>
    /// info comes back through a temporary native Str that is converted to a managed string. value
    /// must already be an Image, because its handle is what the native side fills in.
    /// </summary>
    public void release_readres(ref string info,ref Image value)
    {
        Str a_info = new Str();
        IImgdisplayCnctC_release_readres(m_hndl, a_info.m_hndl, value.m_hndl);
        info = a_info.ToString();
    }

    /// <summary>
    /// Each call wraps the connection's current native data in a new object. For the value, that
    /// object is a separate copy built through the HandleRef constructor shown above.
    /// </summary>
    public IImgdisplayLock getLock() { return new IImgdisplayLock(m_lock); }
    public IImgdisplayInfo getInfo() { return new IImgdisplayInfo(m_info); }
    public IImgdisplayValue getValue() { return new IImgdisplayValue(m_value); }

    IImgdisplayCallb m_callb;
    IImgdisplayCallbC m_callbC;
    HandleRef m_lock;
    HandleRef m_info;
    HandleRef m_value;
}

/// <summary>
/// Connects native server-side requests to managed handlers. join, leave, release and suppress are
/// decoded here, and the attach, detach and abort requests are passed to the base through set.
/// </summary>
internal class IImgdisplayServc : CommServc<IImgdisplayAcpt>
{
    public unsafe IImgdisplayServc(setUint64_f<IImgdisplayAcpt> join, callVoid_f<IImgdisplayAcpt> leave, callVoid_f<IImgdisplayAcpt> release, callVoid_f<IImgdisplayAcpt> suppress,
        getBool_f<IImgdisplayAcpt> attachreq, callVoid_f<IImgdisplayAcpt> attachackn, callVoid_f<IImgdisplayAcpt> detach, callVoid_f<IImgdisplayAcpt> abort)
    {
        m_joinC = joinC;
        m_leaveC = leaveC;
        m_releaseC = releaseC;
        m_suppressC = suppressC;
        m_joinCs = join;
        m_leaveCs = leave;
        m_releaseCs = release;
        m_suppressCs = suppress;
        set(attachreq, attachackn, detach, abort);
    }

    /// <summary>
    /// These are kept as fields for the same reason as in the callback class, because createServcC
    /// wraps these exact instances.
    /// </summary>
    servc_f m_joinC;
	servc_f m_leaveC;
	servc_f m_releaseC;
	servc_f m_suppressC;
	setUint64_f<IImgdisplayAcpt> m_joinCs;
	callVoid_f<IImgdisplayAcpt> m_leaveCs;
	callVoid_f<IImgdisplayAcpt> m_releaseCs;
	callVoid_f<IImgdisplayAcpt> m_suppressCs;
	
	/// <summary>
	/// args points to a setUint64Args record. Its client context is wrapped in a Cltpctxt so the
	/// handler can answer the right client later, and its 64-bit value is passed along as the join
	/// argument.
	/// </summary>
	unsafe void joinC(void* ctxt, void* args)
	{
		setUint64Args* a = (setUint64Args*)args;
		m_joinCs(m_acpt,new Cltpctxt(a->cctxt),a->value);
	}
	/// <summary>
	/// leave, release and suppress carry only a client context, so args is read as a callVoidArgs.
	/// </summary>
	unsafe void leaveC(void* ctxt, void* args)
	{
		callVoidArgs* a = (callVoidArgs*)args;
		m_leaveCs(m_acpt,new Cltpctxt(a->cctxt));
	}
	unsafe void releaseC(void* ctxt, void* args)
	{
		callVoidArgs* a = (callVoidArgs*)args;
		m_releaseCs(m_acpt,new Cltpctxt(a->cctxt));
	}
	unsafe void suppressC(void* ctxt, void* args)
	{
		callVoidArgs* a = (callVoidArgs*)args;
		m_suppressCs(m_acpt,new Cltpctxt(a->cctxt));
	}

    /// <summary>
    /// Builds the eight-entry service table passed by reference to IImgdisplayAcptC_new. Four
    /// entries come from the base class and four from this class.
    /// </summary>
    public IImgdisplayServcC createServcC()
    {
        IImgdisplayServcC s = new IImgdisplayServcC();
        s.m_attachreq = new Servc(m_attachreqC);
        s.m_attachackn = new Servc(m_attachacknC);
        s.m_detach = new Servc(m_detachC);
        s.m_abort = new Servc(m_abortC);
        s.m_join = new Servc(m_joinC);
        s.m_leave = new Servc(m_leaveC);
        s.m_release = new Servc(m_releaseC);
        s.m_suppress = new Servc(m_suppressC);
        return s;
    }
}

/// <summary>
/// Declares the native entry points for the server-side acceptor. IImgdisplayAcpt wraps them.
/// </summary>
public class IImgdisplayAcptC : CommAcpt
{
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_new")]
		protected static extern IntPtr IImgdisplayAcptC_new(ref IImgdisplayServcC sv, HandleRef que);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_delete")]
		protected static extern void IImgdisplayAcptC_delete(HandleRef self);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_cbLock")]
		protected static extern uint IImgdisplayAcptC_cbLock(HandleRef self, IntPtr cctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_cbInfo")]
		protected static extern uint IImgdisplayAcptC_cbInfo(HandleRef self, IntPtr cctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_cbValue")]
		protected static extern uint IImgdisplayAcptC_cbValue(HandleRef self, IntPtr cctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_join_setres")]
		protected static extern void IImgdisplayAcptC_join_setres(HandleRef self, IntPtr cctxt, uint res);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_release_setres")]
		protected static extern void IImgdisplayAcptC_release_setres(HandleRef self, IntPtr cctxt, HandleRef info, HandleRef value);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_setLock")]
		protected static extern void IImgdisplayAcptC_setLock(HandleRef self, HandleRef res, IntPtr cctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_setInfo")]
		protected static extern void IImgdisplayAcptC_setInfo(HandleRef self, HandleRef res, IntPtr cctxt);
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IImgdisplayAcptC_setValue")]
		protected static extern void IImgdisplayAcptC_setValue(HandleRef self, HandleRef res, IntPtr cctxt);
}
/// <summary>
/// A server-side acceptor for the image-display interface. The four request handlers are required,
/// the attach, detach and abort handlers are optional, and native objects are created on the given
/// Commque.
/// </summary>
public class IImgdisplayAcpt : IImgdisplayAcptC
{
    public IImgdisplayAcpt(Commque que, setUint64_f<IImgdisplayAcpt> join, callVoid_f<IImgdisplayAcpt> leave, callVoid_f<IImgdisplayAcpt> release, callVoid_f<IImgdisplayAcpt> suppress,
            getBool_f<IImgdisplayAcpt> attachreq = null, callVoid_f<IImgdisplayAcpt> attachackn = null, callVoid_f<IImgdisplayAcpt> detach = null, callVoid_f<IImgdisplayAcpt> abort = null)
        : base()
    {
        // As in IImgdisplayCnct, m_acpt is set before the native acceptor exists, so every decoded
        // request reaches this instance.
        m_servc = new IImgdisplayServc(join, leave, release, suppress, attachreq, attachackn, detach, abort);
        m_servc.m_acpt = this;
        m_servcC = m_servc.createServcC();

        m_hndl = new HandleRef(this, IImgdisplayAcptC_new(ref m_servcC, que.m_hndl));
    }
	~IImgdisplayAcpt() { IImgdisplayAcptC_delete(m_hndl); }

	/// <summary>
	/// Sends a lock notification to the client identified by cctxt. The native status result is
	/// discarded.
	/// </summary>
	public void cbLock(Cltpctxt cctxt) { IImgdisplayAcptC_cbLock(m_hndl, (IntPtr)cctxt); }
	public void cbInfo(Cltpctxt cctxt) { IImgdisplayAcptC_cbInfo(m_hndl, (IntPtr)cctxt); }
	public void cbValue(Cltpctxt cctxt) { IImgdisplayAcptC_cbValue(m_hndl, (IntPtr)cctxt); }

	/// <summary>
	/// Sends the join result to the native side as 1 for true and 0 for false.
	/// </summary>
	public void join_setres(Cltpctxt cctxt, bool res) { IImgdisplayAcptC_join_setres(m_hndl, (IntPtr)cctxt, (uint)(res ? 1 : 0)); }
	/// <summary>
	/// The string is wrapped in a native Str for the call. value is passed by handle, so it must
	/// not be null.
	/// </summary>
	public void release_setres(Cltpctxt cctxt, string info, Image value)
    {
        Str a_info = new Str(info);
        IImgdisplayAcptC_release_setres(m_hndl, (IntPtr)cctxt, a_info.m_hndl,value.m_hndl);
    }

    /// <summary>
    /// Publishes a new lock, info or value state to the native acceptor for the given client
    /// context.
    /// </summary>
    public void setLock(IImgdisplayLock res, Cltpctxt cctxt) { IImgdisplayAcptC_setLock(m_hndl, res.m_hndl, (IntPtr)cctxt); }
    public void setInfo(IImgdisplayInfo res, Cltpctxt cctxt) { IImgdisplayAcptC_setInfo(m_hndl, res.m_hndl, (IntPtr)cctxt); }
    public void setValue(IImgdisplayValue res, Cltpctxt cctxt) { IImgdisplayAcptC_setValue(m_hndl, res.m_hndl, (IntPtr)cctxt); }


    private IImgdisplayServc m_servc;
    private IImgdisplayServcC m_servcC;
}

/// <summary>
/// Holds a single on/off state in a native object. It follows the same ownership pattern as
/// IImgdisplayValueC, but stores a uint instead of an Image.
/// </summary>
public class IStrfillinLockC {
	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_new")]
	protected static extern IntPtr IStrfillinLockC_new();

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_delete")]
	protected static extern void IStrfillinLockC_delete(HandleRef self);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_clear")]
	protected static extern void IStrfillinLockC_clear(HandleRef self);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_copy")]
	protected static extern void IStrfillinLockC_copy(HandleRef self, HandleRef o);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_equal")]
	protected static extern uint IStrfillinLockC_equal(HandleRef self, HandleRef o);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_getState")]
	protected static extern void IStrfillinLockC_getState(HandleRef self, ref uint buf);

	[DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IStrfillinLockC_setState")]
	protected static extern void IStrfillinLockC_setState(HandleRef self,uint val);

    internal HandleRef m_hndl;

    /// <summary>
    /// Allocates its own native object and copies p's state into it through a local uint, so the
    /// new wrapper does not share p.
    /// </summary>
    protected IStrfillinLockC(HandleRef p)
        : this()
    {
        uint data = 0;
        IStrfillinLockC_getState(p, ref data);
        IStrfillinLockC_setState(m_hndl, data);
    }
    protected IStrfillinLockC() { m_hndl = new HandleRef(this, IStrfillinLockC_new()); }
    ~IStrfillinLockC() { IStrfillinLockC_delete(m_hndl); }
}

public class IStrfillinLock : IStrfillinLockC
{
    internal IStrfillinLock(HandleRef p) : base(p) { }
    public IStrfillinLock() : base() { }
    /// <summary>
    /// The implicit base() call allocates the native object before copy fills it from o.
    /// </summary>
    public IStrfillinLock(IStrfillinLock o) { copy(o); }

    public void clear() { IStrfillinLockC_clear(m_hndl); }
    public bool equal(IStrfillinLock o) { uint r = IStrfillinLockC_equal(m_hndl, o.m_hndl); return r != 0; }
    public void copy(IStrfillinLock o) { IStrfillinLockC_copy(m_hndl, o.m_hndl); }

    /// <summary>
    /// Any nonzero native state reads as true. For example, a stored 5 returns true, and setState
    /// always writes 1 or 0.
    /// </summary>
    public bool getState() { uint data = 0; IStrfillinLockC_getState(m_hndl, ref data); return data != 0; }
    public void setState(bool val) { IStrfillinLockC_setState(m_hndl, val ? (uint)1 : (uint)0); }
}

}
