/*
 * Wraps native objects from lanlador.dll for C#: acceptors that receive pointer and notify
 * requests, a notify connection with its info record, a point of two doubles and a pair of shorts.
 * Each wrapper stores the native pointer in a HandleRef whose wrapper is the C# object, and the
 * classes with finalizers delete their native object there. Acceptors and the connection first
 * build a helper holding the user's delegates and set its back-reference to themselves. They then
 * turn the helper into a struct of callback wrappers and pass that struct by reference to the
 * native constructor. Native code calls back through those delegates, and replies go down again
 * with the request context through join_setres, setLock and setInfo. Booleans cross the boundary
 * as uint 0 or 1, and value objects move data through native copy, get and set calls.
 */
namespace lanlador
{
    /// <summary>IPointerAcpt を C から呼ぶための C#側窓口</summary>
    public class IPointerAcptC : CommAcpt
    {
        /// <summary>
        /// The imports in this class use the cdecl convention and ANSI strings and take the object
        /// pointer first. IPointerAcptC_new builds the native acceptor from the service struct
        /// passed by reference and the queue handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr IPointerAcptC_new(ref IPointerServcC sv, System.Runtime.InteropServices.HandleRef que);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void IPointerAcptC_delete(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint IPointerAcptC_cbLock(System.Runtime.InteropServices.HandleRef self, System.IntPtr cctxt);
        /// <summary>
        /// The request context crosses as a raw IntPtr cast from a Cltpctxt. join_setres takes the
        /// verdict as a uint, and setLock takes the handle of the lock result object.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void IPointerAcptC_join_setres(System.Runtime.InteropServices.HandleRef self, System.IntPtr cctxt, uint res);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void IPointerAcptC_setLock(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef res, System.IntPtr cctxt);
        /// <summary>生成関数は内部用なので，直接呼ばないでください．</summary>
        public IPointerAcptC()
        {
        }
    }
    /// <summary>C# から new して使うのが目的のクラス．</summary>
    public class IPointerAcpt : IPointerAcptC
    {
        /// <summary>
        /// Holds the helper whose delegates native code calls; keeping it in a field keeps those
        /// delegates reachable for as long as this acceptor is.
        /// </summary>
        private IPointerServc m_servc;
        /// <summary>
        /// The struct handed to IPointerAcptC_new by reference, kept next to the helper it was
        /// built from.
        /// </summary>
        private IPointerServcC m_servcC;
        /// <summary>受付側を生成し，各伝票のハンドラを登録します．</summary>
        /// <param name="join">join 要求</param>
        /// <param name="leave">leave 通知</param>
        /// <param name="deliver">deliver 通知</param>
        /// <param name="attachreq">内容を見て認否を true/false で返す</param>
        /// <param name="attachackn">縫い付け完了通知</param>
        /// <param name="detach">切り離し通知</param>
        /// <param name="abort">終了直前の通知</param>
        public IPointerAcpt(Commque que, setUint64_f<IPointerAcpt> join, callVoid_f<IPointerAcpt> leave, setString_f<IPointerAcpt> deliver, getBool_f<IPointerAcpt> attachreq = null, callVoid_f<IPointerAcpt> attachackn = null, callVoid_f<IPointerAcpt> detach = null, callVoid_f<IPointerAcpt> abort = null)
        {
            // join, leave and deliver have no defaults, while the four lifecycle handlers default
            // to null and are passed on as given.
            m_servc = new IPointerServc(join, leave, deliver, attachreq, attachackn, detach, abort);
            // Set before the struct is built and before the native object exists, so the helper
            // already refers to this acceptor when native code can first call it.
            m_servc.m_acpt = this;
            // Converts the helper's delegates into the C-side struct; it must exist before the
            // native constructor below, which takes it by ref.
            m_servcC = m_servc.createServcC();
            // HandleRef pairs the native pointer with this object, so the object stays reachable
            // for the length of every native call that is given the handle.
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, IPointerAcptC_new(ref m_servcC, que.m_hndl));
        }
        ~IPointerAcpt()
        {
            // Frees the native acceptor created in the constructor; the handle is not usable
            // afterwards.
            IPointerAcptC_delete(m_hndl);
        }
        /// <summary>lock 要求を受けたことを下層へ伝えます．</summary>
        public void cbLock(Cltpctxt cctxt)
        {
            // Passes the context, cast to IntPtr, so the lower layer knows which received request
            // is meant.
            IPointerAcptC_cbLock(m_hndl, (System.IntPtr)cctxt);
        }
        /// <summary>join の可否を返答します．</summary>
        public void join_setres(Cltpctxt cctxt, bool res)
        {
            // false becomes 0u and true becomes 1u, the form the native function takes for the
            // verdict.
            IPointerAcptC_join_setres(m_hndl, (System.IntPtr)cctxt, res == false ? 0u : 1u);
        }
        /// <summary>lock の応答を行います．</summary>
        public void setLock(IPointerLock res, Cltpctxt cctxt)
        {
            // Only the lock object's native handle is passed, with the context of the request
            // being answered; res must not be null.
            IPointerAcptC_setLock(m_hndl, res.m_hndl, (System.IntPtr)cctxt);
        }
    }
    /// <summary>INotifyInfo を C から呼ぶための C#側窓口</summary>
    public class INotifyInfoC
    {
        /// <summary>
        /// Native pointer of the info object, created by the parameterless constructor and freed by
        /// the finalizer. It is internal so other wrappers such as INotifyAcpt.setInfo can pass it
        /// to native calls.
        /// </summary>
        internal System.Runtime.InteropServices.HandleRef m_hndl;
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr INotifyInfoC_new();
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyInfoC_delete(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyInfoC_clear(System.Runtime.InteropServices.HandleRef self);

        /// <summary>
        /// copy writes o into self, and equal returns a nonzero uint when the two objects match.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyInfoC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint INotifyInfoC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
    
        /// <summary>
        /// getData fills a caller-supplied record buffer and setData loads one, both passing the
        /// buffer by its handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyInfoC_getData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyInfoC_setData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);
        /// <summary>
        /// Builds an independent object from a native pointer this wrapper does not own. this()
        /// allocates a fresh native object first, then the data record is read from p into a
        /// temporary buffer and written into the new object. The finalizer therefore frees only the
        /// new object, and p stays with its source.
        /// </summary>
        protected INotifyInfoC(System.Runtime.InteropServices.HandleRef p)
            : this()
        {
            // Temporary record that only carries the data across; it must exist before getData
            // writes into it.
            Mrcrd buf = new Mrcrd();

            INotifyInfoC_getData(p, buf.m_hndl);
            INotifyInfoC_setData(m_hndl, buf.m_hndl);
        }
        protected INotifyInfoC()
        {
            // Every instance owns the native object allocated here, including those built from a
            // handle, because that constructor chains to this one.
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, INotifyInfoC_new());
        }
        ~INotifyInfoC()
        {
            // Frees the native object this wrapper allocated.
            INotifyInfoC_delete(m_hndl);
        }
    }
    /// <summary>実際に使う関数を定義した INotifyInfo</summary>
    public class INotifyInfo : INotifyInfoC
    {
        /// <summary>
        /// Used by INotifyCnct.getInfo. The base constructor copies the data into new native
        /// storage, so the result owns its memory rather than the connection's.
        /// </summary>
        internal INotifyInfo(System.Runtime.InteropServices.HandleRef p)
            : base(p)
        {
        }
        /// <summary>
        /// Chains implicitly to the protected parameterless base constructor, which allocates the
        /// native object.
        /// </summary>
        public INotifyInfo()
        {
        }
        /// <summary>o の値を複写して生成します．</summary>
        public INotifyInfo(INotifyInfo o)
        {
            // The base constructor has already allocated native storage, so copy only writes o's
            // values into it; o must not be null.
            copy(o);
        }
        /// <summary>変数群を初期値にします．</summary>
        public void clear()
        {
            // Resets the native fields in place; the handle and its ownership stay the same.
            INotifyInfoC_clear(m_hndl);
        }
        /// <summary>
        /// 同一値判定.
        /// </summary>
        public bool equal(INotifyInfo o)
        {
            // Any nonzero native result counts as equal: 1 gives true and 0 gives false.
            return (INotifyInfoC_equal(m_hndl, o.m_hndl) == 0u) ? false : true;
        }

        /// <summary>
        /// 値複写.
        /// o の値を自分へ複写．
        /// </summary>
        public void copy(INotifyInfo o)
        {
            // Data flows from o into this object; o must not be null.
            INotifyInfoC_copy(m_hndl, o.m_hndl);
        }
        /// <summary>
		/// データ取得
 		/// </summary>
		public Mrcrd getData()
        {
            // A new buffer is created on each call, so the caller receives its own record, filled
            // by the native getter.
            Mrcrd buf = new Mrcrd();
            INotifyInfoC_getData(m_hndl, buf.m_hndl);
            return buf;
        }
        /// <summary>
		/// データ設定
 		/// </summary>
		public void setData(Mrcrd val)
        {
            // val is passed by handle, and its wrapper stays with the caller.
            INotifyInfoC_setData(m_hndl, val.m_hndl);
        }
    }
    /// <summary>INotifyCallb を C から呼ぶための C#側窓口</summary>
    internal class INotifyCallb : CommCallb<INotifyCnct>
    {
        /// <summary>
        /// Native-facing info callback; it ignores the context pointer and forwards to m_cbInfoCs
        /// with the connection. Holding it in a field keeps the delegate alive.
        /// </summary>
        private callb_f m_cbInfoC;
        /// <summary>
        /// Managed info handler; it starts as a no-op and is replaced by the user's delegate when
        /// one is given.
        /// </summary>
        private cbVoid_f<INotifyCnct> m_cbInfoCs;
        /// <summary>
        /// The short result is taken from the connection's own retval method.
        /// </summary>
        protected override short retval(INotifyCnct cnct)
        {
            return cnct.retval();
        }
        private static cbVoid_f<INotifyCnct> dr;

        /// <summary>
        /// 各コールバックを Delegate として与えます．
        /// info に null を与えると，何もしないコールバック関数を呼びます．
        /// </summary>
        public unsafe INotifyCallb(
            cbVoid_f<INotifyCnct> info
,
            cbVoid_f<INotifyCnct> connect
,
            cbVoid_f<INotifyCnct> disconn
,
            cbVoid_f<INotifyCnct> abort
,
            cbVoid_f<INotifyCnct> open
,
            cbVoid_f<INotifyCnct> close
,
            cbInt16_f<INotifyCnct> respond
)
        {
            // The lambda reads m_cbInfoCs at call time, not at creation, so the replacement below
            // still takes effect; m_cnct is whatever the owner assigns after construction.
            m_cbInfoC = (void* ctxt) =>
            {
                m_cbInfoCs(m_cnct);
            };

            // No-op default, so info callbacks still have a target when info is null.
            m_cbInfoCs = (INotifyCnct cnct) =>
            {
            };

            set(connect, disconn, abort, open, close, respond);

            // Assigned after set has registered the other handlers; a null info keeps the no-op.
            if (info != null) m_cbInfoCs = info;
        }

        public INotifyCallbC createCallbC()
        {
            // Wraps each native-facing delegate in a Callb for the struct. The connect through
            // respond members are inherited from the base class, and only the info member is added
            // by this class.
            return new INotifyCallbC()
            {
                    m_cbConnect = new Callb(m_cbConnectC),
                    m_cbDisconn = new Callb(m_cbDisconnC),
                    m_cbAbort = new Callb(m_cbAbortC),
                    m_cbOpen = new Callb(m_cbOpenC),
                    m_cbClose = new Callb(m_cbCloseC),
                    m_cbRespond = new Callb(m_cbRespondC),
                    m_cbInfo = new Callb(m_cbInfoC)
            }
;
        }
    }
    /// <summary>
	/// INotifyCnct を C から呼ぶための C#窓口
	/// C# からは，new して使うだけ．
	/// </summary>
    public class INotifyCnctC : CommCnct
    {
        /// <summary>
        /// INotifyCnctC_new receives the callback struct by reference and returns the native
        /// connection. INotifyCnctC_getInfo returns a pointer to the connection's info object,
        /// which no wrapper here deletes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr INotifyCnctC_new(ref INotifyCallbC cb);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyCnctC_delete(System.Runtime.InteropServices.HandleRef self);
        /// <summary>
        /// enable takes the switch as uint 0 or 1 and returns the native int result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern int INotifyCnctC_enable(System.Runtime.InteropServices.HandleRef self, uint ena);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr INotifyCnctC_getInfo(System.Runtime.InteropServices.HandleRef self);
    
        public INotifyCnctC()
        {
        }
    }
    /// <summary>
	/// INotifyCnct を C# から呼ぶための手順群
	/// </summary>
    public class INotifyCnct : INotifyCnctC
    {
        /// <summary>
        /// Helper holding the user's callbacks; stored so its delegates stay reachable while native
        /// code can call them.
        /// </summary>
        private INotifyCallb m_callb;
        /// <summary>
        /// Callback struct passed by reference to INotifyCnctC_new.
        /// </summary>
        private INotifyCallbC m_callbC;
        /// <summary>
        /// Pointer to the connection's info object, wrapped with this connection as its HandleRef
        /// wrapper; it is never passed to a delete call.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef m_info;
        /// <summary>各コールバックを登録して生成します．</summary>
        public INotifyCnct(cbVoid_f<INotifyCnct> info = null, cbVoid_f<INotifyCnct> connect = null, cbVoid_f<INotifyCnct> disconn = null, cbVoid_f<INotifyCnct> abort = null, cbVoid_f<INotifyCnct> open = null, cbVoid_f<INotifyCnct> close = null, cbInt16_f<INotifyCnct> respond = null)
        {
            // Every callback parameter defaults to null; a null info gets the no-op handler set up
            // in INotifyCallb.
            m_callb = new INotifyCallb(info, connect, disconn, abort, open, close, respond);
            // Set before the struct is built, so forwarded callbacks such as info receive this
            // connection.
            m_callb.m_cnct = this;
            m_callbC = m_callb.createCallbC();
            // The native constructor needs the finished struct, so this step must follow
            // createCallbC.
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, INotifyCnctC_new(ref m_callbC));
            // Queried once after construction; later getInfo calls reuse this pointer instead of
            // asking the native side again.
            m_info = new System.Runtime.InteropServices.HandleRef(this, INotifyCnctC_getInfo(m_hndl));
        }
        ~INotifyCnct()
        {
            // Frees the native connection; m_info is not freed separately.
            INotifyCnctC_delete(m_hndl);
        }
        /// <summary>
        /// ena で有効/無効を切り替えます．
        /// </summary>
        public int enable(bool ena)
        {
            // true is sent as 1u and false as 0u, and the native int result is returned unchanged.
            return INotifyCnctC_enable(m_hndl, ena == false ? 0u : 1u);
        }
        /// <summary>Info 取得</summary>
        public INotifyInfo getInfo()
        {
            // Each call returns a new INotifyInfo holding a copy of the connection's info data
            // taken at that moment, stored in its own native object.
            return new INotifyInfo(m_info);
        }
    }
    /// <summary>INotifyAcpt 宛の伝票を C から受ける窓口</summary>
    internal class INotifyServc : CommServc<INotifyAcpt>
    {
        /// <summary>
        /// Native-facing entry for the enable request, kept in a field so the delegate stays alive
        /// while the struct built from it is in use.
        /// </summary>
        private servc_f m_enableC;
        /// <summary>
        /// User handler that answers enable.
        /// </summary>
        private setBool_f<INotifyAcpt> m_enableCs;
        /// <summary>
        /// Called by native code with an argument block; args must point to a setBoolArgs as the
        /// native side lays it out.
        /// </summary>
        private unsafe void enableC(void* ctxt, void* args)
        {
            setBoolArgs* p = (setBoolArgs*)args;

            // The raw context is wrapped as a Cltpctxt and any nonzero value becomes true, so a
            // value of 2 gives true. The handler also receives the owning acceptor.
            m_enableCs(m_acpt, new Cltpctxt(p->cctxt), p->value == 0u ? false : true);
        }
        /// <summary>
		/// 各伝票が走ると，登録ハンドラが駆動する．
		/// </summary>
        public unsafe INotifyServc(setBool_f<INotifyAcpt> enable // enable を true/false で応答する
,
            getBool_f<INotifyAcpt> attachreq // 内容を見て認否を true/false で返す
,
            callVoid_f<INotifyAcpt> attachackn // 縫い付け完了通知
,
            callVoid_f<INotifyAcpt> detach // 切り離し通知
,
            callVoid_f<INotifyAcpt> abort // 終了直前の通知
)
        {
            // The method group becomes a servc_f delegate, and the field keeps it from being
            // collected.
            m_enableC = enableC;
            m_enableCs = enable;

            set(attachreq, attachackn, detach, abort);
        }

        public INotifyServcC createServcC()
        {
            // Builds the struct of service wrappers; the four lifecycle entries come from the base
            // class, and enable is added by this class.
            return new INotifyServcC()
            {
                    m_attachreq = new Servc(m_attachreqC),
                    m_attachackn = new Servc(m_attachacknC),
                    m_detach = new Servc(m_detachC),
                    m_abort = new Servc(m_abortC),
                    m_enable = new Servc(m_enableC)
            }
;
        }
    }
    /// <summary>INotifyAcpt を C から呼ぶための C#側窓口</summary>
    public class INotifyAcptC : CommAcpt
    {
        /// <summary>
        /// INotifyAcptC_new takes the service struct by reference and the queue handle. cbInfo
        /// acknowledges an info request, and setInfo sends an info object's handle as the reply for
        /// a given context.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr INotifyAcptC_new(ref INotifyServcC sv, System.Runtime.InteropServices.HandleRef que);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyAcptC_delete(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint INotifyAcptC_cbInfo(System.Runtime.InteropServices.HandleRef self, System.IntPtr cctxt);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void INotifyAcptC_setInfo(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef res, System.IntPtr cctxt);
        /// <summary>
        /// 生成関数は内部用なので，直接呼ばないでください．
		/// </summary>
        public INotifyAcptC()
        {
        }
    }
    /// <summary>
	/// C#から new して使うのが目的のクラス．
	/// </summary>
    public class INotifyAcpt : INotifyAcptC
    {
        /// <summary>
        /// Helper holding the enable and lifecycle delegates; kept in a field so they stay
        /// reachable while the acceptor lives.
        /// </summary>
        private INotifyServc m_servc;
        /// <summary>
        /// Struct passed by reference to INotifyAcptC_new.
        /// </summary>
        private INotifyServcC m_servcC;
        /// <summary>受付側を生成し，各伝票のハンドラを登録します．</summary>
        /// <param name="enable">info 前の enable を true/false で応答する</param>
        /// <param name="attachreq">内容を見て認否を true/false で返す</param>
        /// <param name="attachackn">縫い付け完了通知</param>
        /// <param name="detach">切り離し通知</param>
        /// <param name="abort">終了直前の通知</param>
        public INotifyAcpt(Commque que, setBool_f<INotifyAcpt> enable, getBool_f<INotifyAcpt> attachreq = null, callVoid_f<INotifyAcpt> attachackn = null, callVoid_f<INotifyAcpt> detach = null, callVoid_f<INotifyAcpt> abort = null)
        {
            // enable has no default; the other handlers default to null.
            m_servc = new INotifyServc(enable, attachreq, attachackn, detach, abort);
            // Set before the struct exists, so enableC already passes this acceptor to the user's
            // enable handler.
            m_servc.m_acpt = this;
            m_servcC = m_servc.createServcC();
            // Needs the finished struct and the queue's native handle; que must not be null.
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, INotifyAcptC_new(ref m_servcC, que.m_hndl));
        }
        ~INotifyAcpt()
        {
            // Frees the native acceptor.
            INotifyAcptC_delete(m_hndl);
        }
        /// <summary>
        /// info 要求を受けたことを下層へ伝えます．
        /// </summary>
        public void cbInfo(Cltpctxt cctxt)
        {
            // Passes the context as IntPtr to identify the info request being acknowledged.
            INotifyAcptC_cbInfo(m_hndl, (System.IntPtr)cctxt);
        }
        /// <summary>
        ///  cbInfo で info 要求を受けた後 info の応答を行う。
        /// </summary>
        public void setInfo(INotifyInfo res, Cltpctxt cctxt)
        {
            // res is passed only by handle, and the HandleRef keeps res reachable for the duration
            // of the call.
            INotifyAcptC_setInfo(m_hndl, res.m_hndl, (System.IntPtr)cctxt);
        }
    }
    /// <summary>
    /// Owns a native point of two doubles, and every instance deletes its native object in the
    /// finalizer, including points adopted from a raw pointer.
    /// </summary>
    public class DpntC
    {
        /// <summary>
        /// Native pointer of the point; internal so other points and static operations can pass it
        /// to native calls.
        /// </summary>
        internal System.Runtime.InteropServices.HandleRef m_hndl;
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_new(double x, double y);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void DpntC_delete(System.Runtime.InteropServices.HandleRef self);
        /// <summary>
        /// The three copy overloads copy from the second argument into the first: handle to handle,
        /// raw memory into this point, or this point into raw memory.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void DpntC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef p);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern unsafe void DpntC_copy(System.Runtime.InteropServices.HandleRef self, void* p);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern unsafe void DpntC_copy(void* self, System.Runtime.InteropServices.HandleRef p);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint DpntC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef p);
        /// <summary>
        /// isnull and equal return a uint where nonzero means true.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint DpntC_isnull(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern double DpntC_x(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern double DpntC_y(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void DpntC_add(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef p);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void DpntC_sub(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef p);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void DpntC_mul(System.Runtime.InteropServices.HandleRef self, double c);
        /// <summary>
        /// sum, diff, scale, inv and abs return a newly created native point that the caller
        /// adopts, while add, sub and mul change self in place.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_sum(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef m);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_diff(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef m);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_scale(System.Runtime.InteropServices.HandleRef self, double c);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_inv(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr DpntC_abs(System.Runtime.InteropServices.HandleRef self);
        /// <summary>
        /// prod and det combine two points into a single double.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern double DpntC_prod(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef m);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern double DpntC_det(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef m);
        /// <summary>
        /// Adopts p, and the finalizer will delete it, so p must not be owned elsewhere.
        /// </summary>
        protected DpntC(System.IntPtr p)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, p);
        }
        /// <summary>
        /// Allocates a new native point with the given coordinates.
        /// </summary>
        protected DpntC(double x, double y)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, DpntC_new(x, y));
        }
        ~DpntC()
        {
            DpntC_delete(m_hndl);
        }
    }
    /// <summary>
    /// Managed point with in-place operations that return this for chaining, value operations that
    /// return new points, and operators built on the value forms.
    /// </summary>
    public class Dpnt : DpntC
    {
        /// <summary>
        /// Allocates a zero point through this() and then copies the coordinates from p, so the new
        /// object never owns p's memory.
        /// </summary>
        internal unsafe Dpnt(void* p)
            : this()
        {
            DpntC_copy(m_hndl, p);
        }
        /// <summary>
        /// Takes ownership of a pointer returned by a native value operation; sum, diff, scale, inv
        /// and abs use it.
        /// </summary>
        internal Dpnt(System.IntPtr p)
            : base(p)
        {
        }
        /// <summary>
        /// Writes this point's coordinates into the memory at p, which must hold a native point.
        /// </summary>
        internal unsafe void save(void* p)
        {
            DpntC_copy(p, m_hndl);
        }
        public Dpnt()
            : this(0.0, 0.0)
        {
        }
        public Dpnt(double x, double y)
            : base(x, y)
        {
        }
        /// <summary>
        /// Allocates through this() and then copies, so the new point and p own separate native
        /// objects.
        /// </summary>
        public Dpnt(Dpnt p)
            : this()
        {
            copy(p);
        }
        /// <summary>
        /// Returns this so calls can be chained, as in a.copy(b).add(c).
        /// </summary>
        public Dpnt copy(Dpnt p)
        {
            DpntC_copy(m_hndl, p.m_hndl);
            return this;
        }
        public bool equal(Dpnt p)
        {
            return (DpntC_equal(m_hndl, p.m_hndl) == 0u) ? false : true;
        }
        public bool isnull()
        {
            // A nonzero native result means the point counts as null.
            return (DpntC_isnull(m_hndl) == 0u) ? false : true;
        }
        public double x()
        {
            return DpntC_x(m_hndl);
        }
        public double y()
        {
            return DpntC_y(m_hndl);
        }
        public Dpnt add(Dpnt p)
        {
            // Changes this point rather than creating one and returns it for chaining, whereas sum
            // returns a new point.
            DpntC_add(m_hndl, p.m_hndl); return this;
        }
        public Dpnt sub(Dpnt p)
        {
            DpntC_sub(m_hndl, p.m_hndl); return this;
        }
        public Dpnt mul(double c)
        {
            DpntC_mul(m_hndl, c); return this;
        }
        public Dpnt sum(Dpnt p)
        {
            // The native call allocates the result, and the internal IntPtr constructor adopts it
            // so its finalizer frees it.
            return new Dpnt(DpntC_sum(m_hndl, p.m_hndl));
        }
        public Dpnt diff(Dpnt p)
        {
            return new Dpnt(DpntC_diff(m_hndl, p.m_hndl));
        }
        public Dpnt scale(double c)
        {
            return new Dpnt(DpntC_scale(m_hndl, c));
        }
        public Dpnt inv()
        {
            return new Dpnt(DpntC_inv(m_hndl));
        }
        public Dpnt abs()
        {
            return new Dpnt(DpntC_abs(m_hndl));
        }
        /// <summary>内積をとります</summary>
        static public double prod(Dpnt p1, Dpnt p2)
        {
            // Static so both operands are explicit; p1 * p2 also reaches it.
            return DpntC_prod(p1.m_hndl, p2.m_hndl);
        }
        /// <summary>外積をとります．</summary>
        static public double det(Dpnt p1, Dpnt p2)
        {
            return DpntC_det(p1.m_hndl, p2.m_hndl);
        }
        public override bool Equals(object obj)
        {
            if (!(obj is Dpnt))
                return false;
            // Any non-Dpnt, including null, is unequal; otherwise the native comparison decides.
            return equal((Dpnt)obj);
        }
        public override int GetHashCode()
        {
            // Points with the same |x| - |y| share a hash; for example, (1, 0), (2, 1) and (-2, 1)
            // all give d = 1.0.
            double d = System.Math.Abs(x()) - System.Math.Abs(y());

            // XOR folds the two 32-bit halves of the double's bits into one int, which gives the
            // same result on either byte order. For example, d = 1.0 has bits 0x3FF0000000000000,
            // halves 0 and 0x3FF00000, and hash 1072693248, while (3, 3) gives d = 0 and hash 0.
            byte[] bytes = System.BitConverter.GetBytes(d);
            int i1 = System.BitConverter.ToInt32(bytes, 0);
            int i2 = System.BitConverter.ToInt32(bytes, 4);

            return i1 ^ i2;
        }
        public static bool operator ==(Dpnt p1, Dpnt p2)
        {
            // The same reference, including both null, is equal without any native call.
            if (System.Object.ReferenceEquals(p1, p2))
                return true;

            // Casting to object compares references with null, which avoids calling this operator
            // again.
            if ((System.Object)p1 == null || (System.Object)p2 == null)
                return false;

            // Both operands are non-null here, so Equals goes on to the native comparison.
            return p1.Equals(p2);
        }
        public static bool operator !=(Dpnt p1, Dpnt p2)
        {
            return !(p1 == p2);
        }
        public override string ToString()
        {
            // Formats as x:y using the current culture; (1.5, 2) gives 1.5:2 where the decimal
            // separator is a period.
            return string.Format("{0}:{1}", x(), y());
        }
        public static Dpnt operator +(Dpnt p1, Dpnt p2)
        {
            // The operators use the value forms, so each + or - allocates a new native point.
            return p1.sum(p2);
        }
        public static Dpnt operator -(Dpnt p1, Dpnt p2)
        {
            return p1.diff(p2);
        }
        public static Dpnt operator -(Dpnt p)
        {
            // Unary minus calls inv and yields a new point.
            return p.inv();
        }
        public static Dpnt operator *(Dpnt p, double c)
        {
            return p.scale(c);
        }
        public static Dpnt operator /(Dpnt p, double c)
        {
            // Division scales by the reciprocal, so p / 4 is p.scale(0.25); c = 0 makes 1 / c
            // positive infinity, which is what scale receives.
            return p.scale(1 / c);
        }
        public static double operator *(Dpnt p1, Dpnt p2)
        {
            // Point times point yields the inner product as a double, not a point.
            return prod(p1, p2);
        }
    }
    /// <summary>
    /// Owns a native pair of shorts with the same ownership pattern as DpntC: the pointer
    /// constructor adopts memory, the value constructor allocates and the finalizer deletes.
    /// </summary>
    public class SpairC
    {
        internal System.Runtime.InteropServices.HandleRef m_hndl;
        /// <summary>
        /// first and second read the two shorts, and the copy overloads copy from the second
        /// argument into the first, as for points.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern System.IntPtr SpairC_new(short f, short s);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void SpairC_delete(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern short SpairC_first(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern short SpairC_second(System.Runtime.InteropServices.HandleRef self);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern void SpairC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern unsafe void SpairC_copy(System.Runtime.InteropServices.HandleRef self, void* c);
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern unsafe void SpairC_copy(void* self, System.Runtime.InteropServices.HandleRef c);
        /// <summary>
        /// equal returns a uint in which nonzero means equal.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("lanlador.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        protected static extern uint SpairC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);
        /// <summary>
        /// Adopts p, which the finalizer deletes later.
        /// </summary>
        protected SpairC(System.IntPtr p)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, p);
        }
        /// <summary>
        /// Allocates a native pair from f and s.
        /// </summary>
        protected SpairC(short f, short s)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, SpairC_new(f, s));
        }
        ~SpairC()
        {
            // Frees the native pair owned by this wrapper.
            SpairC_delete(m_hndl);
        }
    }
}
