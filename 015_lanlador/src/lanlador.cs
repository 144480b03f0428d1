/*
 * Wraps objects and a request protocol exported by lanlador.dll. IStrfillinInfo and
 * IStrfillinValue each own one native object, created in the constructor and deleted in the
 * finalizer, and move string data across the boundary through Str buffers. On the client side,
 * IStrfillinCnct builds an IStrfillinCallb whose delegates the native connection calls back. It
 * forwards join, leave, release, suppress and update requests, and join and release results are
 * read later with the readres methods. On the server side, IStrfillinAcpt builds an
 * IStrfillinServc that unpacks native argument structs and dispatches them to managed handlers,
 * which answer through the setres, set and cb methods.
 */
namespace lanlador {
  using System;
  using System.Runtime.InteropServices;

  /************************************************************************
  IStrfillinInfo interface class.
  ************************************************************************/

  public class IStrfillinInfoC {
    /// <summary>
    /// Handle to the native object this wrapper owns; pairing it with this keeps the wrapper alive
    /// until each P/Invoke call that receives it returns.
    /// </summary>
    internal HandleRef m_hndl;

    /// <summary>
    /// Every native entry point takes the owning handle first; getData and setData exchange the
    /// string through a Str handle, not a raw pointer.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinInfoC_new();

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinInfoC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinInfoC_clear(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinInfoC_copy(HandleRef self, HandleRef o);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IStrfillinInfoC_equal(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinInfoC_getData(HandleRef self,
        HandleRef buf);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinInfoC_setData(HandleRef self,
        HandleRef val);

    /// <summary>
    /// Builds a new, separately owned native object through this() and copies only the data string
    /// out of p via a Str buffer; p is neither kept nor deleted, so it may stay with another owner
    /// such as a connection.
    /// </summary>
    protected IStrfillinInfoC(HandleRef p) : this() {
      Str b = new Str();

      // The read must come first: the buffer is empty until getData fills it from p.
      IStrfillinInfoC_getData(p, b.m_hndl);
      IStrfillinInfoC_setData(this.m_hndl, b.m_hndl);
    }

    protected IStrfillinInfoC() {
      // Every instance gets its own native object here, and the finalizer is the only place in
      // this class that deletes it.
      m_hndl = new HandleRef(this, IStrfillinInfoC_new());
    }

    /// <summary>
    /// Runs when the garbage collector finalizes the wrapper, so the native object lives until
    /// then.
    /// </summary>
    ~IStrfillinInfoC() {
      IStrfillinInfoC_delete(m_hndl);
    }
  }

  public class IStrfillinInfo : IStrfillinInfoC {
    /// <summary>
    /// Used by IStrfillinCnct.getInfo to hand out a copy of the connection's info object rather
    /// than a wrapper around it.
    /// </summary>
    internal IStrfillinInfo(HandleRef p) : base(p) { }

    public IStrfillinInfo() { }
    /// <summary>
    /// The base constructor first creates a fresh native object, then copy fills it from o; a null
    /// o throws NullReferenceException when its handle is read.
    /// </summary>
    public IStrfillinInfo(IStrfillinInfo o) {
      copy(o);
    }

    public void clear() {
      IStrfillinInfoC.IStrfillinInfoC_clear(m_hndl);
    }
    public bool equal(IStrfillinInfo o) {
      // The native result is a uint, and any nonzero value counts as equal.
      return IStrfillinInfoC.IStrfillinInfoC_equal(m_hndl, o.m_hndl) != 0;
    }
    public void copy(IStrfillinInfo o) {
      IStrfillinInfoC.IStrfillinInfoC_copy(m_hndl, o.m_hndl);
    }

    public string getData() {
      // Native code writes into an empty Str buffer, which is then converted to a managed string;
      // each call uses a new buffer.
      Str b = new Str();

      IStrfillinInfoC.IStrfillinInfoC_getData(m_hndl, b.m_hndl);

      return b.ToString();
    }
    public void setData(string val) {
      // The string is wrapped in a Str so native code receives it by handle, like every other
      // string argument here.
      Str b = new Str(val);

      IStrfillinInfoC.IStrfillinInfoC_setData(m_hndl, b.m_hndl);
    }
  }


  /************************************************************************
  IStrfillinValue interface class.
  ************************************************************************/

  public class IStrfillinValueC {
    internal HandleRef m_hndl;

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinValueC_new();

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinValueC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinValueC_clear(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinValueC_copy(HandleRef self, HandleRef o);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IStrfillinValueC_equal(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinValueC_getData(HandleRef self,
        HandleRef buf);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinValueC_setData(HandleRef self,
        HandleRef val);

    /// <summary>
    /// Copies the data string from p into this wrapper's own new native value object; p is left
    /// untouched and is not deleted by this wrapper.
    /// </summary>
    protected IStrfillinValueC(HandleRef p) : this() {
      Str b = new Str();

      IStrfillinValueC_getData(p, b.m_hndl);
      IStrfillinValueC_setData(this.m_hndl, b.m_hndl);
    }

    protected IStrfillinValueC() {
      m_hndl = new HandleRef(this, IStrfillinValueC_new());
    }

    ~IStrfillinValueC() {
      IStrfillinValueC_delete(m_hndl);
    }
  }

  /// <summary>
  /// Same structure and ownership as IStrfillinInfo over the value entry points; the HandleRef
  /// constructor is what IStrfillinCnct.getValue uses to return a copy.
  /// </summary>
  public class IStrfillinValue : IStrfillinValueC {
    internal IStrfillinValue(HandleRef p) : base(p) { }

    public IStrfillinValue() { }
    public IStrfillinValue(IStrfillinValue o) {
      copy(o);
    }

    public void clear() {
      IStrfillinValueC.IStrfillinValueC_clear(m_hndl);
    }
    public bool equal(IStrfillinValue o) {
      return IStrfillinValueC.IStrfillinValueC_equal(m_hndl, o.m_hndl) != 0;
    }
    public void copy(IStrfillinValue o) {
      IStrfillinValueC.IStrfillinValueC_copy(m_hndl, o.m_hndl);
    }

    public string getData() {
      Str b = new Str();

      IStrfillinValueC.IStrfillinValueC_getData(m_hndl, b.m_hndl);

      return b.ToString();
    }
    public void setData(string val) {
      Str b = new Str(val);

      IStrfillinValueC.IStrfillinValueC_setData(m_hndl, b.m_hndl);
    }
  }


  /************************************************************************
  IStrfillin communication callback.
  ************************************************************************/

  internal class IStrfillinCallb : CommCallb<IStrfillinCnct> {
    /// <summary>
    /// Native-facing delegates, each forwarding to the matching managed handler below.
    /// </summary>
    private callb_f m_cbLockC;
    private callb_f m_cbInfoC;
    private callb_f m_cbValueC;

    /// <summary>
    /// Managed handlers, never null once the constructor has run, because a missing argument leaves
    /// a no-op in place.
    /// </summary>
    private cbVoid_f<IStrfillinCnct> m_cbLockCs;
    private cbVoid_f<IStrfillinCnct> m_cbInfoCs;
    private cbVoid_f<IStrfillinCnct> m_cbValueCs;

    /// <summary>
    /// Supplies the connection's status to the base class.
    /// </summary>
    protected override short retval(IStrfillinCnct cnct) { return cnct.retval(); }

    /// <summary>
    /// Only the lock, info and value notifications are wired in this class; the other six handlers
    /// go to the base class through set.
    /// </summary>
    public unsafe IStrfillinCallb(
        cbVoid_f<IStrfillinCnct> lck,
        cbVoid_f<IStrfillinCnct> info,
        cbVoid_f<IStrfillinCnct> value,
        cbVoid_f<IStrfillinCnct> connect,
        cbVoid_f<IStrfillinCnct> disconn,
        cbVoid_f<IStrfillinCnct> abort,
        cbVoid_f<IStrfillinCnct> open,
        cbVoid_f<IStrfillinCnct> close,
        cbInt16_f<IStrfillinCnct> respond) {

      // The lambdas read m_cbLockCs and m_cnct when invoked, not when created, so the handler
      // assignments below and the later setting of m_cnct by IStrfillinCnct still take effect.
      // ctxt is ignored.
      m_cbLockC = new callb_f((void* ctxt) => {
        m_cbLockCs(m_cnct);
      });
      m_cbInfoC = new callb_f((void* ctxt) => {
        m_cbInfoCs(m_cnct);
      });
      m_cbValueC = new callb_f((void* ctxt) => {
        m_cbValueCs(m_cnct);
      });

      // No-op defaults let a connection built without, say, an info handler take that notification
      // instead of throwing on a null delegate.
      m_cbLockCs = (cnct) => { };
      m_cbInfoCs = (cnct) => { };
      m_cbValueCs = (cnct) => { };

      this.set(connect, disconn, abort, open, close, respond);

      if (lck != null) m_cbLockCs = lck;
      if (info != null) m_cbInfoCs = info;
      if (value != null) m_cbValueCs = value;
    }

    /// <summary>
    /// Packs all nine native-facing delegates, six inherited and three from this class, into the
    /// struct handed to IStrfillinCnctC_new; each call wraps them in new Callb values.
    /// </summary>
    public IStrfillinCallbC createCallbC() {
      return new IStrfillinCallbC {
        m_cbConnect = new Callb(m_cbConnectC),
        m_cbDisconn = new Callb(m_cbDisconnC),
        m_cbAbort = new Callb(m_cbAbortC),
        m_cbOpen = new Callb(m_cbOpenC),
        m_cbClose = new Callb(m_cbCloseC),
        m_cbRespond = new Callb(m_cbRespondC),
        m_cbLock = new Callb(m_cbLockC),
        m_cbInfo = new Callb(m_cbInfoC),
        m_cbValue = new Callb(m_cbValueC),
      };
    }
  }


  /************************************************************************
  IStrfillin communication connection.
  ************************************************************************/

  public class IStrfillinCnctC : CommCnct {
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinCnctC_new(ref IStrfillinCallbC cb);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinCnctC_delete(HandleRef self);

    /// <summary>
    /// sctxt passes through unchanged, and the Int32 results of these requests reach the caller
    /// without interpretation.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 IStrfillinCnctC_join(HandleRef self,
        UInt64 sctxt);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 IStrfillinCnctC_leave(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 IStrfillinCnctC_release(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 IStrfillinCnctC_suppress(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern Int32 IStrfillinCnctC_update(HandleRef self,
        HandleRef val);

    /// <summary>
    /// Result readers: the caller supplies storage, a UInt32 or two Str handles, that native code
    /// fills.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinCnctC_join_readres(HandleRef self,
        ref UInt32 lck);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinCnctC_release_readres(HandleRef self,
        HandleRef info,
        HandleRef value);

    /// <summary>
    /// These return pointers to objects held inside the native connection; no delete call for them
    /// exists in this code.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinCnctC_getLock(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinCnctC_getInfo(HandleRef self);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinCnctC_getValue(HandleRef self);
  }

  public class IStrfillinCnct : IStrfillinCnctC {
    /// <summary>
    /// Kept in fields so the callback object and the delegates the struct refers to stay reachable
    /// for as long as the connection is.
    /// </summary>
    private IStrfillinCallb m_callb;
    private IStrfillinCallbC m_callbC;

    /// <summary>
    /// Handles to connection-held native objects, fetched once at construction.
    /// </summary>
    private HandleRef m_lock;
    private HandleRef m_info;
    private HandleRef m_value;

    /// <summary>
    /// Every handler is optional; omitted ones fall back to the callback object's no-op defaults or
    /// to the base class.
    /// </summary>
    public IStrfillinCnct(
        cbVoid_f<IStrfillinCnct> lck = null,
        cbVoid_f<IStrfillinCnct> info = null,
        cbVoid_f<IStrfillinCnct> value = null,
        cbVoid_f<IStrfillinCnct> connect = null,
        cbVoid_f<IStrfillinCnct> disconn = null,
        cbVoid_f<IStrfillinCnct> abort = null,
        cbVoid_f<IStrfillinCnct> open = null,
        cbVoid_f<IStrfillinCnct> close = null,
        cbInt16_f<IStrfillinCnct> respond = null) {

      m_callb = new IStrfillinCallb(lck, info, value,
          connect, disconn, abort, open, close, respond);
      // m_cnct must be set before the native connection exists, since each lock, info and value
      // callback passes it to the managed handler.
      m_callb.m_cnct = this;
      m_callbC = m_callb.createCallbC();

      // The struct is passed by reference, and m_hndl is valid only from this line on, so the
      // getLock, getInfo and getValue calls must follow it.
      m_hndl = new HandleRef(this, IStrfillinCnctC_new(ref m_callbC));

      m_lock = new HandleRef(this, IStrfillinCnctC_getLock(m_hndl));
      m_info = new HandleRef(this, IStrfillinCnctC_getInfo(m_hndl));
      m_value = new HandleRef(this, IStrfillinCnctC_getValue(m_hndl));
    }

    /// <summary>
    /// Deletes only the native connection; the lock, info and value handles come from it and get no
    /// delete call here.
    /// </summary>
    ~IStrfillinCnct() {
      IStrfillinCnctC.IStrfillinCnctC_delete(m_hndl);
    }

    /// <summary>
    /// join pairs with join_readres and release with release_readres; leave, suppress and update
    /// have no result reader in this class.
    /// </summary>
    public Int32 join(UInt64 sctxt) {
      return IStrfillinCnctC.IStrfillinCnctC_join(m_hndl, sctxt);
    }

    public Int32 leave() {
      return IStrfillinCnctC.IStrfillinCnctC_leave(m_hndl);
    }

    public Int32 release() {
      return IStrfillinCnctC.IStrfillinCnctC_release(m_hndl);
    }

    public Int32 suppress() {
      return IStrfillinCnctC.IStrfillinCnctC_suppress(m_hndl);
    }

    public Int32 update(string val) {
      Str b = new Str(val);

      return IStrfillinCnctC.IStrfillinCnctC_update(m_hndl, b.m_hndl);
    }

    /// <summary>
    /// The native side reports the lock result as a UInt32. Nonzero becomes true. locked starts at 0,
    /// so lck is false if nothing is written.
    /// </summary>
    public void join_readres(ref bool lck) {
      UInt32 locked = 0;

      IStrfillinCnctC.IStrfillinCnctC_join_readres(m_hndl, ref locked);

      lck = locked != 0;
    }
    /// <summary>
    /// Both ref arguments are always overwritten, each with the string from a fresh Str buffer that
    /// native code filled.
    /// </summary>
    public void release_readres(ref string info, ref string value) {
      Str b = new Str();
      Str d = new Str();

      IStrfillinCnctC.IStrfillinCnctC_release_readres(m_hndl, b.m_hndl, d.m_hndl);

      info = b.ToString();
      value = d.ToString();
    }

    /// <summary>
    /// Each call returns a new wrapper built from the connection's lock handle.
    /// </summary>
    public IStrfillinLock getLock() {
      return new IStrfillinLock(m_lock);
    }
    /// <summary>
    /// Returns a copy: the HandleRef constructor makes a new native info object and copies the data
    /// string into it, so setData on the result writes the copy's own native object, not the one
    /// behind m_info.
    /// </summary>
    public IStrfillinInfo getInfo() {
      return new IStrfillinInfo(m_info);
    }
    public IStrfillinValue getValue() {
      return new IStrfillinValue(m_value);
    }
  }


  /************************************************************************
  IStrfillin communication service.
  ************************************************************************/

  internal class IStrfillinServc : CommServc<IStrfillinAcpt> {
    /// <summary>
    /// Native-facing service entry points, bound to the instance methods below.
    /// </summary>
    private servc_f m_joinC;
    private servc_f m_leaveC;
    private servc_f m_releaseC;
    private servc_f m_suppressC;
    private servc_f m_updateC;

    /// <summary>
    /// Managed handlers are stored exactly as passed, with no no-op fallback, so each must be
    /// non-null before the native side dispatches that request.
    /// </summary>
    private setUint64_f<IStrfillinAcpt> m_joinCs;
    private callVoid_f<IStrfillinAcpt> m_leaveCs;
    private callVoid_f<IStrfillinAcpt> m_releaseCs;
    private callVoid_f<IStrfillinAcpt> m_suppressCs;
    private setString_f<IStrfillinAcpt> m_updateCs;

    /// <summary>
    /// args points to a setUint64Args struct; its cctxt is wrapped in a new Cltpctxt on every call
    /// and its value passed on, with m_acpt as the accepter. ctxt is unused.
    /// </summary>
    unsafe private void joinC(void* ctxt, void* args) {
      setUint64Args* cargs = (setUint64Args*) args;

      m_joinCs(m_acpt, new Cltpctxt(cargs->cctxt), cargs->value);
    }
    /// <summary>
    /// leave, release and suppress share the callVoidArgs layout, which carries only the client
    /// context.
    /// </summary>
    unsafe private void leaveC(void* ctxt, void* args) {
      callVoidArgs* cargs = (callVoidArgs*) args;

      m_leaveCs(m_acpt, new Cltpctxt(cargs->cctxt));
    }
    unsafe private void releaseC(void* ctxt, void* args) {
      callVoidArgs* cargs = (callVoidArgs*) args;

      m_releaseCs(m_acpt, new Cltpctxt(cargs->cctxt));
    }
    unsafe private void suppressC(void* ctxt, void* args) {
      callVoidArgs* cargs = (callVoidArgs*) args;

      m_suppressCs(m_acpt, new Cltpctxt(cargs->cctxt));
    }
    /// <summary>
    /// The native string in cargs-&gt;value becomes a managed string through a Str before the
    /// handler sees it.
    /// </summary>
    unsafe private void updateC(void* ctxt, void* args) {
      setStringArgs* cargs = (setStringArgs*) args;
      Str b = new Str(cargs->value);

      m_updateCs(m_acpt, new Cltpctxt(cargs->cctxt), b.ToString());
    }

    /// <summary>
    /// attachreq, attachackn, detach and abort go to the base class through set; the five request
    /// handlers are kept here.
    /// </summary>
    public unsafe IStrfillinServc(
        setUint64_f<IStrfillinAcpt> join,
        callVoid_f<IStrfillinAcpt> leave,
        callVoid_f<IStrfillinAcpt> release,
        callVoid_f<IStrfillinAcpt> suppress,
        setString_f<IStrfillinAcpt> update,
        getBool_f<IStrfillinAcpt> attachreq,
        callVoid_f<IStrfillinAcpt> attachackn,
        callVoid_f<IStrfillinAcpt> detach,
        callVoid_f<IStrfillinAcpt> abort
        ) {

      // Binding to instance methods lets each entry point reach m_acpt and the stored handlers.
      m_joinC = new servc_f(this.joinC);
      m_leaveC = new servc_f(this.leaveC);
      m_releaseC = new servc_f(this.releaseC);
      m_suppressC = new servc_f(this.suppressC);
      m_updateC = new servc_f(this.updateC);

      m_joinCs = join;
      m_leaveCs = leave;
      m_releaseCs = release;
      m_suppressCs = suppress;
      m_updateCs = update;

      this.set(attachreq, attachackn, detach, abort);
    }

    /// <summary>
    /// Packs the four inherited and five local entry points into the struct passed to
    /// IStrfillinAcptC_new; each call creates new Servc values.
    /// </summary>
    public IStrfillinServcC createServcC() {
      return new IStrfillinServcC {
        m_attachreq = new Servc(m_attachreqC),
        m_attachackn = new Servc(m_attachacknC),
        m_detach = new Servc(m_detachC),
        m_abort = new Servc(m_abortC),

        m_join = new Servc(m_joinC),
        m_leave = new Servc(m_leaveC),
        m_release = new Servc(m_releaseC),
        m_suppress = new Servc(m_suppressC),
        m_update = new Servc(m_updateC),
      };
    }
  }


  /************************************************************************
  IStrfillin communication accepter.
  ************************************************************************/

  public class IStrfillinAcptC : CommAcpt {
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IStrfillinAcptC_new(ref IStrfillinServcC sv,
        HandleRef que);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_delete(HandleRef self);

    /// <summary>
    /// Notification triggers for one client context; the wrapper methods discard the uint result.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IStrfillinAcptC_cbLock(HandleRef self,
        IntPtr cctxt);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IStrfillinAcptC_cbInfo(HandleRef self,
        IntPtr cctxt);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint IStrfillinAcptC_cbValue(HandleRef self,
        IntPtr cctxt);

    /// <summary>
    /// Result writers, the server-side counterparts of the connection's readres calls: a uint for
    /// join, two Str handles for release.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_join_setres(HandleRef self,
        IntPtr cctxt, uint res);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_release_setres(HandleRef self,
        IntPtr cctxt, HandleRef info, HandleRef value);

    /// <summary>
    /// Argument order here is result handle first, client context second, the reverse of the setres
    /// calls.
    /// </summary>
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_setLock(HandleRef self,
        HandleRef res, IntPtr cctxt);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_setInfo(HandleRef self,
        HandleRef res, IntPtr cctxt);
    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IStrfillinAcptC_setValue(HandleRef self,
        HandleRef res, IntPtr cctxt);
  }

  public class IStrfillinAcpt : IStrfillinAcptC {
    /// <summary>
    /// Held in fields so the service object and its delegates stay reachable as long as the
    /// accepter is.
    /// </summary>
    private IStrfillinServc m_servc;
    private IStrfillinServcC m_servcC;

    /// <summary>
    /// The five request handlers are required positionally; the attach, detach and abort handlers
    /// are optional. que must be non-null, since its handle is read.
    /// </summary>
    public IStrfillinAcpt(Commque que,
        setUint64_f<IStrfillinAcpt> join,
        callVoid_f<IStrfillinAcpt> leave,
        callVoid_f<IStrfillinAcpt> release,
        callVoid_f<IStrfillinAcpt> suppress,
        setString_f<IStrfillinAcpt> update,
        getBool_f<IStrfillinAcpt> attachreq = null,
        callVoid_f<IStrfillinAcpt> attachackn = null,
        callVoid_f<IStrfillinAcpt> detach = null,
        callVoid_f<IStrfillinAcpt> abort = null) {

      m_servc = new IStrfillinServc(join, leave, release, suppress, update,
          attachreq, attachackn, detach, abort);
      // m_acpt is set before native creation because every dispatch method passes it to the
      // managed handler.
      m_servc.m_acpt = this;
      m_servcC = m_servc.createServcC();

      m_hndl = new HandleRef(this, IStrfillinAcptC_new(ref m_servcC, que.m_hndl));
    }

    /// <summary>
    /// Deletes only the native accepter; que's native object is not deleted here.
    /// </summary>
    ~IStrfillinAcpt() {
      IStrfillinAcptC.IStrfillinAcptC_delete(m_hndl);
    }

    /// <summary>
    /// cctxt becomes a native pointer through Cltpctxt's explicit conversion to IntPtr.
    /// </summary>
    public void cbLock(Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_cbLock(m_hndl, (IntPtr) cctxt);
    }
    public void cbInfo(Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_cbInfo(m_hndl, (IntPtr) cctxt);
    }
    public void cbValue(Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_cbValue(m_hndl, (IntPtr) cctxt);
    }

    /// <summary>
    /// Encodes res as 1 or 0 in the uint that the client side reads back through join_readres.
    /// </summary>
    public void join_setres(Cltpctxt cctxt, bool res) {
      IStrfillinAcptC.IStrfillinAcptC_join_setres(m_hndl, (IntPtr) cctxt,
          res ? (uint) 1 : 0);
    }
    /// <summary>
    /// Each string is wrapped in its own Str and sent in the same info, value order that
    /// release_readres uses.
    /// </summary>
    public void release_setres(Cltpctxt cctxt, string info, string value) {
      Str b = new Str(info);
      Str d = new Str(value);

      IStrfillinAcptC.IStrfillinAcptC_release_setres(m_hndl, (IntPtr) cctxt, b.m_hndl, d.m_hndl);
    }

    /// <summary>
    /// Sends the handle of the wrapped native object; a null res throws before the native call.
    /// </summary>
    public void setLock(IStrfillinLock res, Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_setLock(m_hndl, res.m_hndl, (IntPtr) cctxt);
    }
    public void setInfo(IStrfillinInfo res, Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_setInfo(m_hndl, res.m_hndl, (IntPtr) cctxt);
    }
    public void setValue(IStrfillinValue res, Cltpctxt cctxt) {
      IStrfillinAcptC.IStrfillinAcptC_setValue(m_hndl, res.m_hndl, (IntPtr) cctxt);
    }
  }


  /// <summary>
  /// Per-client request state built on a Cltpctxt.
  /// </summary>
  public class PfRep : Cltpctxt {
    internal object m_iact;
    internal UInt64 m_sctxt;
    internal bool m_deferred;
    internal bool m_error;
    internal bool m_released;

    /// <summary>
    /// Clears only m_deferred and m_error; m_released, m_sctxt and m_iact keep their values.
    /// </summary>
    internal void reset() {
      m_deferred = false;
      m_error = false;
    }

    /// <summary>
    /// Maps the error flag to a status: m_error true gives -1, false gives 0.
    /// </summary>
    internal Int16 retval() {
      return (Int16)(m_error ? -1 : 0);
    }

    /// <summary>
    /// Starts with m_sctxt at 0 and all three flags false; iact is stored as an untyped object.
    /// </summary>
    public PfRep(Cltpctxt cctxt, object iact) : base(cctxt) {
      m_iact = iact;
      m_sctxt = 0;
      m_deferred = false;
      m_error = false;
      m_released = false;
    }
  }
}
