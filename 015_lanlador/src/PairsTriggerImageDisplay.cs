/*
 * Wraps objects that live in the native lanlador.dll library in managed classes, and connects two
 * component interfaces to handler methods found by reflection. Each value wrapper keeps a
 * HandleRef to a native object that its constructor either allocates or adopts. It forwards every
 * accessor, copy and comparison to a Cdecl export, and frees the object in its finalizer. The pair
 * types build value equality, hashing and text formatting on top of the native equal and accessor
 * calls. IfTrigger and IfImage each build an acceptor whose callbacks point back into themselves,
 * look up prefix-named methods on the component, and push lock, info and image updates to their
 * clients.
 */
using System.Runtime.InteropServices;
namespace lanlador
{
    //############################################//
    ////////////// Class definitions ///////////////
    //############################################//

    public class Spair : SpairC
    {
        /// <summary>
        /// Builds a fresh 0:0 pair through the chained default constructor, then fills it from the
        /// raw native memory at p. The copy runs in the same direction as copy(c), from p into this
        /// pair.
        /// </summary>
        internal unsafe Spair(void* p)
            : this()
        {
            SpairC_copy(m_hndl, p);
        }
        /// <summary>
        /// Passes p straight to the base constructor instead of allocating. Unlike the void*
        /// constructor, it copies nothing from p.
        /// </summary>
        internal Spair(System.IntPtr p)
            : base(p)
        {
        }
        /// <summary>
        /// Reverse of the void* constructor: writes this pair's values into the native memory at p,
        /// so a pair held elsewhere in native memory can be filled from this wrapper.
        /// </summary>
        internal unsafe void save(void* p)
        {
            SpairC_copy(p, m_hndl);
        }

        /// <summary>
        /// This is the one constructor that hands values to the base. The default constructor and,
        /// through it, the copy constructor both route through here.
        /// </summary>
        public Spair(short f, short s)
            : base(f, s)
        {
        }

        public Spair()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Creates its own 0:0 pair first and then copies c into it, so the two wrappers never
        /// share a native object. A null c fails inside copy when c.m_hndl is read.
        /// </summary>
        public Spair(Spair c)
            : this()
        {
            this.copy(c);
        }



        /// <summary>
        /// Every read goes to the native object and nothing is cached in the wrapper, so a later
        /// copy into this pair is visible at once.
        /// </summary>
        public short first()
        {
            return SpairC_first(m_hndl);
        }


        public short second()
        {
            return SpairC_second(m_hndl);
        }


        /// <summary>
        /// Copies c's values into this pair's native object and returns this, so calls can be
        /// chained, as in new Spair().copy(a).first().
        /// </summary>
        public Spair copy(Spair c)
        {
            SpairC_copy(m_hndl, c.m_hndl);
            return this;
        }


        /// <summary>
        /// The native call reports equality as a uint, and any nonzero result counts as equal.
        /// </summary>
        public bool equal(Spair c)
        {
            return !(0 == SpairC_equal(m_hndl, c.m_hndl));
        }

        /// <summary>
        /// The is test fails for null and for objects of other types, so both return false before
        /// the native comparison runs.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            return obj is Spair && this.equal((Spair)obj);
        }

        /// <summary>
        /// Adds the two shorts as ints, so 3:4 and 4:3 both hash to 7. The sum always stays within
        /// int, between -65536 and 65534.
        /// </summary>
        public override int GetHashCode()
        {
            return this.first() + this.second();
        }

        /// <summary>
        /// The casts to object in the null check keep it from calling this operator again. Two
        /// nulls are equal through the reference test, one null is unequal, and otherwise Equals
        /// decides.
        /// </summary>
        public static bool operator ==(Spair p1, Spair p2)
        {
            if (System.Object.ReferenceEquals(p1, p2))
            {
                return true;
            }
            if ((object)p1 == null || (object)p2 == null)
            {
                return false;
            }
            return p1.Equals(p2);
        }

        public static bool operator !=(Spair p1, Spair p2)
        {
            return !(p1 == p2);
        }

        /// <summary>
        /// Formats the pair as first:second, for example 3:4.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}", first(), second());
        }

    }


    /// <summary>
    /// Owns a native int pair through m_hndl. Lpair reaches the library only through the protected
    /// externs declared here.
    /// </summary>
    public class LpairC
    {
        /// <summary>
        /// HandleRef ties the native pointer to this wrapper, so the wrapper is not collected while
        /// a call that uses the handle is still running.
        /// </summary>
        internal System.Runtime.InteropServices.HandleRef m_hndl;

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr LpairC_new(int f, int s);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LpairC_delete(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int LpairC_first(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int LpairC_second(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LpairC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);

        /// <summary>
        /// Overloads of the same export: these two copy a pair from, or into, raw native memory
        /// instead of another wrapper.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void LpairC_copy(System.Runtime.InteropServices.HandleRef self, void* c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void LpairC_copy(void* self, System.Runtime.InteropServices.HandleRef c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint LpairC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);


        /// <summary>
        /// Adopts p without allocating. The finalizer later passes p to LpairC_delete, so the
        /// wrapper takes ownership of it.
        /// </summary>
        protected LpairC(System.IntPtr p)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, p);
        }

        /// <summary>
        /// Allocates a new native pair holding f and s.
        /// </summary>
        protected LpairC(int f, int s)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, LpairC_new(f, s));
        }

        /// <summary>
        /// Frees the native pair when the garbage collector finalizes the wrapper. There is no
        /// Dispose, so the release time depends on collection.
        /// </summary>
        ~LpairC()
        {
            LpairC_delete(m_hndl);
        }
    }

    public class Lpair : LpairC
    {
        /// <summary>
        /// Allocates a 0:0 pair, then copies the contents at p into it; p itself is not adopted.
        /// </summary>
        internal unsafe Lpair(void* p)
            : this()
        {
            LpairC_copy(m_hndl, p);
        }
        internal Lpair(System.IntPtr p)
            : base(p)
        {
        }
        /// <summary>
        /// Writes this pair's values out to the native memory at p.
        /// </summary>
        internal unsafe void save(void* p)
        {
            LpairC_copy(p, m_hndl);
        }

        public Lpair(int f, int s)
            : base(f, s)
        {
        }

        public Lpair()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Allocates its own native pair before copying, so changes to c do not show up here
        /// afterwards.
        /// </summary>
        public Lpair(Lpair c)
            : this()
        {
            this.copy(c);
        }



        public int first()
        {
            return LpairC_first(m_hndl);
        }


        public int second()
        {
            return LpairC_second(m_hndl);
        }


        /// <summary>
        /// Copies c into this pair and returns this for chaining.
        /// </summary>
        public Lpair copy(Lpair c)
        {
            LpairC_copy(m_hndl, c.m_hndl);
            return this;
        }


        /// <summary>
        /// A nonzero native result means equal.
        /// </summary>
        public bool equal(Lpair c)
        {
            return !(0 == LpairC_equal(m_hndl, c.m_hndl));
        }

        public override bool Equals(System.Object obj)
        {
            return obj is Lpair && this.equal((Lpair)obj);
        }

        public override int GetHashCode()
        {
            // Adds the two ints. In the default unchecked context an overflowing sum wraps, so
            // int.MaxValue:1 hashes to int.MinValue.
            return this.first() + this.second();
        }

        /// <summary>
        /// Same null handling as the Spair operator: the reference test covers two nulls, and a
        /// single null compares unequal.
        /// </summary>
        public static bool operator ==(Lpair p1, Lpair p2)
        {
            if (System.Object.ReferenceEquals(p1, p2))
            {
                return true;
            }
            if ((object)p1 == null || (object)p2 == null)
            {
                return false;
            }
            return p1.Equals(p2);
        }

        public static bool operator !=(Lpair p1, Lpair p2)
        {
            return !(p1 == p2);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", first(), second());
        }

    }


    /// <summary>
    /// Owns a native pair of doubles through m_hndl, using the same allocate, adopt and finalize
    /// pattern as LpairC.
    /// </summary>
    public class DpairC
    {
        internal System.Runtime.InteropServices.HandleRef m_hndl;

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr DpairC_new(double f, double s);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DpairC_delete(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern double DpairC_first(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern double DpairC_second(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DpairC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void DpairC_copy(System.Runtime.InteropServices.HandleRef self, void* c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void DpairC_copy(void* self, System.Runtime.InteropServices.HandleRef c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint DpairC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef c);


        /// <summary>
        /// Adopts p; the finalizer later frees it through DpairC_delete.
        /// </summary>
        protected DpairC(System.IntPtr p)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, p);
        }

        /// <summary>
        /// Allocates a new native pair holding f and s.
        /// </summary>
        protected DpairC(double f, double s)
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, DpairC_new(f, s));
        }

        /// <summary>
        /// Releases the native pair during finalization.
        /// </summary>
        ~DpairC()
        {
            DpairC_delete(m_hndl);
        }
    }

    public class Dpair : DpairC
    {
        /// <summary>
        /// Allocates a 0:0 pair and fills it from the native memory at p.
        /// </summary>
        internal unsafe Dpair(void* p)
            : this()
        {
            DpairC_copy(m_hndl, p);
        }
        internal Dpair(System.IntPtr p)
            : base(p)
        {
        }
        /// <summary>
        /// Copies this pair's values into the native memory at p.
        /// </summary>
        internal unsafe void save(void* p)
        {
            DpairC_copy(p, m_hndl);
        }

        public Dpair(double f, double s)
            : base(f, s)
        {
        }

        public Dpair()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Gives the copy its own native object, then copies c's values into it.
        /// </summary>
        public Dpair(Dpair c)
            : this()
        {
            this.copy(c);
        }



        public double first()
        {
            return DpairC_first(m_hndl);
        }


        public double second()
        {
            return DpairC_second(m_hndl);
        }


        public Dpair copy(Dpair c)
        {
            DpairC_copy(m_hndl, c.m_hndl);
            return this;
        }


        public bool equal(Dpair c)
        {
            // A nonzero native result means equal.
            return !(0 == DpairC_equal(m_hndl, c.m_hndl));
        }

        public override bool Equals(System.Object obj)
        {
            return obj is Dpair && this.equal((Dpair)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the difference of absolute values. For 3.0:1.0, x is 2.0, whose IEEE 754 bits
            // 0x4000000000000000 split into halves 0 and 0x40000000, giving 1073741824.
            double x = System.Math.Abs(this.first()) - System.Math.Abs(this.second());
            byte[] b = System.BitConverter.GetBytes(x);
            // XOR is symmetric, so the result is the same whichever four-byte half BitConverter
            // reads first under this platform's byte order.
            int first = System.BitConverter.ToInt32(b, 0);
            int second = System.BitConverter.ToInt32(b, 4);
            return first ^ second;
        }

        public static bool operator ==(Dpair p1, Dpair p2)
        {
            if (System.Object.ReferenceEquals(p1, p2))
            {
                return true;
            }
            if ((object)p1 == null || (object)p2 == null)
            {
                return false;
            }
            return p1.Equals(p2);
        }

        public static bool operator !=(Dpair p1, Dpair p2)
        {
            return !(p1 == p2);
        }

        public override string ToString()
        {
            // string.Format uses the current culture here, so 1.5:2 can print as 1,5:2 where
            // commas are the decimal separator.
            return string.Format("{0}:{1}", first(), second());
        }

    }

    /// <summary>
    /// Exposes a trigger interface: clients join and activate it through an IActivatorAcpt, and
    /// each activation is passed to a handler method on the component.
    /// </summary>
    public class IfTrigger : IfBase<IActivatorAcpt, IfTrigger>
    {
        /// <summary>
        /// The handler is found by name in the constructor. It stays null when the component's type
        /// has no public method named pfx_onTrigger.
        /// </summary>
        private System.Reflection.MethodInfo m_onTrigger;

        public IfTrigger(string pfx, ToolComp comp,
                IfHandler onAbort = null, IfHandler onFirstClt = null, IfHandler onLastClt = null)
            : base(comp, onAbort, onFirstClt, onLastClt, null, null)
        {
            // The acceptor gets the component's queue and delegates back into this object, with
            // one slot left null. Of these callbacks, activate is the only one implemented in this
            // class.
            this.m_acpt = new IActivatorAcpt(comp.getQueue(),
                new setUint64_f<IActivatorAcpt>(this.join),
                new callVoid_f<IActivatorAcpt>(this.leave),
                    new callVoid_f<IActivatorAcpt>(this.activate),
                    new getBool_f<IActivatorAcpt>(this.attachreq),
						null,
                    new callVoid_f<IActivatorAcpt>(this.detach),
                    new callVoid_f<IActivatorAcpt>(this.abort));
            // GetType returns the runtime type, so the handler may be declared on a subclass of
            // ToolComp. GetMethod by name alone finds only public methods and throws
            // AmbiguousMatchException when the name is overloaded.
            var cls = comp.GetType();
            m_onTrigger = cls.GetMethod(pfx + "_onTrigger");
        }

        /// <summary>
        /// Hands the generic base this object as its concrete interface type.
        /// </summary>
        protected override IfTrigger ToIact()
        {
            return this;
        }



        /// <summary>
        /// Gives a joining client the current lock state held in m_locked.
        /// </summary>
        protected override void join_setres(Cltpctxt cctxt)
        {
            m_acpt.join_setres(cctxt, m_locked);
        }

        /// <summary>
        /// Builds one lock message holding val and reuses it for every client record in m_pfreps.
        /// The message is set on each client before that client's callback fires.
        /// </summary>
        protected override void cbLock(bool val)
        {
            IActivatorLock lock_1 = new IActivatorLock();
            lock_1.setState(val);
            foreach (var kvp in m_pfreps)
            {
                m_acpt.setLock(lock_1, kvp.Value);
                m_acpt.cbLock(kvp.Value);
            }
        }

        /// <summary>
        /// Runs when a client activates the trigger. It finds that client's record and calls the
        /// handler with this interface and the record. It then answers right away unless the
        /// handler set m_deferred, in which case the reply is left to later code.
        /// </summary>
        private void activate(IActivatorAcpt acpt, Cltpctxt cctxt)
        {
            try
            {
                var pfrep = findPfRep(cctxt);
                object[] parms = { this, pfrep };
                m_onTrigger.Invoke(m_comp, parms);
                // A call that is not deferred is answered with the record's retval, and the
                // record's error flag is cleared after the response.
                if (!pfrep.m_deferred)
                {
                    acpt.respond(cctxt, pfrep.retval());
                    pfrep.m_error = false;
                }
            }
            catch (System.Exception e)
            {
                // Any exception is written to the console with the acceptor name and is not
                // rethrown, so no response is sent for that activation. This includes a handler
                // failure, which Invoke wraps in TargetInvocationException.
                System.Console.WriteLine("{0}.activate(): Exception occured {1}", m_acpt.getName(), e);
            }
        }

    }

    /// <summary>
    /// Exposes an image display interface: clients join and release it through an IImgdisplayAcpt,
    /// and the text and image it shows come from two getter methods on the component.
    /// </summary>
    public class IfImage : IfBase<IImgdisplayAcpt, IfImage>
    {

        /// <summary>
        /// Both getters are looked up by name in the constructor and called with this interface as
        /// their only argument. The casts require getInfo to return a string and getValue to return
        /// an Image.
        /// </summary>
        private System.Reflection.MethodInfo m_getInfo;
        private System.Reflection.MethodInfo m_getValue;

        public IfImage(string pfx, ToolComp comp,
                IfHandler onAbort = null, IfHandler onFirstClt = null, IfHandler onLastClt = null,
                IfHandler onFirstSubscr = null, IfHandler onLastSubscr = null)
            : base(comp, onAbort, onFirstClt, onLastClt, onFirstSubscr, onLastSubscr)
        {
            // Unlike IfTrigger, this acceptor gets release and suppress callbacks, and the base
            // also receives the subscription handlers.
            this.m_acpt = new IImgdisplayAcpt(comp.getQueue(),
                new setUint64_f<IImgdisplayAcpt>(this.join),
                new callVoid_f<IImgdisplayAcpt>(this.leave),
                    new callVoid_f<IImgdisplayAcpt>(this.release),
                    new callVoid_f<IImgdisplayAcpt>(this.suppress),
                    new getBool_f<IImgdisplayAcpt>(this.attachreq),
						null,
                    new callVoid_f<IImgdisplayAcpt>(this.detach),
                    new callVoid_f<IImgdisplayAcpt>(this.abort));
            var cls = comp.GetType();
            m_getInfo = cls.GetMethod(pfx + "_getInfo");
            m_getValue = cls.GetMethod(pfx + "_getValue");

        }
        /// <summary>
        /// Pushes fresh info to released clients. It returns without calling the getter when the
        /// interface is closed or m_released is empty; otherwise it reads the text once and sends
        /// the same message to each released client.
        /// </summary>
        public void cbInfo()
        {
            if (!isopen() || m_released.Count == 0)
                return;
            IImgdisplayInfo info = new IImgdisplayInfo();
            string str = (string)m_getInfo.Invoke(m_comp, new object[] { this });
            info.setData(str);
            foreach (var pfrep in m_released)
            {
                m_acpt.setInfo(info, pfrep);
                m_acpt.cbInfo(pfrep);
            }
        }
        /// <summary>
        /// Follows the same pattern as cbInfo for the image: one getValue call per update, shared
        /// by all released clients.
        /// </summary>
        public void cbValue()
        {
            if (!isopen() || m_released.Count == 0)
                return;
            IImgdisplayValue value = new IImgdisplayValue();
            Image image = (Image)m_getValue.Invoke(m_comp, new object[] { this });
            value.setData(image);
            foreach (var pfrep in m_released)
            {
                m_acpt.setValue(value, pfrep);
                m_acpt.cbValue(pfrep);
            }
        }
        protected override IfImage ToIact()
        {
            return this;
        }

        protected override void join_setres(Cltpctxt cctxt)
        {
            m_acpt.join_setres(cctxt, m_locked);
        }
        /// <summary>
        /// When a client is released, both getters are called, so the response carries the current
        /// text and image along with that client's context.
        /// </summary>
        protected override void release_setres(Cltpctxt cctxt)
        {
            var str = (string)m_getInfo.Invoke(m_comp, new object[] { this });
            Image image = (Image)m_getValue.Invoke(m_comp, new object[] { this });
            m_acpt.release_setres(cctxt, str, image);
        }

        /// <summary>
        /// Sends the lock state to every client in m_pfreps, not only the released ones in
        /// m_released.
        /// </summary>
        protected override void cbLock(bool val)
        {
            IImgdisplayLock lock_1 = new IImgdisplayLock();
            lock_1.setState(val);
            foreach (var kvp in m_pfreps)
            {
                m_acpt.setLock(lock_1, kvp.Value);
                m_acpt.cbLock(kvp.Value);
            }
        }
    }

    /// <summary>
    /// Owns a native lock object whose state is a uint.
    /// </summary>
    public class IDisplayLockC
    {
        internal System.Runtime.InteropServices.HandleRef m_hndl;

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr IDisplayLockC_new();

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayLockC_delete(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayLockC_clear(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayLockC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint IDisplayLockC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayLockC_getState(System.Runtime.InteropServices.HandleRef self, ref uint buf);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayLockC_setState(System.Runtime.InteropServices.HandleRef self, uint val);


        /// <summary>
        /// Copies by value: the chained constructor allocates a new native object, then the state
        /// read from p is written into it. p is neither adopted nor freed here.
        /// </summary>
        protected IDisplayLockC(System.Runtime.InteropServices.HandleRef p)
            :this()
        {
            // Initialized because a ref argument must be definitely assigned before the call.
            uint buf = 0;
            IDisplayLockC_getState(p, ref buf);
            IDisplayLockC_setState(m_hndl, buf);

        }

        protected IDisplayLockC()
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, IDisplayLockC_new());
        }

        /// <summary>
        /// Frees the native lock when the wrapper is finalized.
        /// </summary>
        ~IDisplayLockC()
        {
            IDisplayLockC_delete(m_hndl);
        }
    }

    public class IDisplayLock : IDisplayLockC
    {
        internal IDisplayLock(System.Runtime.InteropServices.HandleRef p)
            : base(p)
        {

        }
        public IDisplayLock()
            : base()
        {
        }
        /// <summary>
        /// Allocates its own native lock before copying o's state into it.
        /// </summary>
        public IDisplayLock(IDisplayLock o)
            : base()
        {
            this.copy(o);
        }



        public void clear()
        {
            IDisplayLockC_clear(m_hndl);
        }


        public bool equal(IDisplayLock o)
        {
            return !(0 == IDisplayLockC_equal(m_hndl, o.m_hndl));
        }


        public void copy(IDisplayLock o)
        {
            IDisplayLockC_copy(m_hndl, o.m_hndl);
        }


        /// <summary>
        /// Any nonzero native state reads as true.
        /// </summary>
        public bool getState()
        {
            uint buf = 0;
            IDisplayLockC_getState(m_hndl, ref buf);
            return !(0 == buf);
        }


        public void setState(bool val)
        {
            // Stores true as 1 and false as 0.
            IDisplayLockC_setState(m_hndl, val ? (uint)1 : 0);
        }

    }


    public class IDisplayInfoC
    {
        internal System.Runtime.InteropServices.HandleRef m_hndl;

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr IDisplayInfoC_new();

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayInfoC_delete(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayInfoC_clear(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayInfoC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint IDisplayInfoC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayInfoC_getData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayInfoC_setData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);


        /// <summary>
        /// Copies the text from p into a newly allocated native object through a temporary Str
        /// buffer; p stays with its owner.
        /// </summary>
        protected IDisplayInfoC(System.Runtime.InteropServices.HandleRef p)
            :this()
        {
            Str buf = new Str();
            IDisplayInfoC_getData(p, buf.m_hndl);
            IDisplayInfoC_setData(m_hndl, buf.m_hndl);

        }

        protected IDisplayInfoC()
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, IDisplayInfoC_new());
        }

        /// <summary>
        /// Frees the native info object when the wrapper is finalized.
        /// </summary>
        ~IDisplayInfoC()
        {
            IDisplayInfoC_delete(m_hndl);
        }
    }

    public class IDisplayInfo : IDisplayInfoC
    {
        internal IDisplayInfo(System.Runtime.InteropServices.HandleRef p)
            : base(p)
        {

        }
        public IDisplayInfo()
            : base()
        {
        }
        public IDisplayInfo(IDisplayInfo o)
            : base()
        {
            this.copy(o);
        }



        public void clear()
        {
            IDisplayInfoC_clear(m_hndl);
        }


        public bool equal(IDisplayInfo o)
        {
            return !(0 == IDisplayInfoC_equal(m_hndl, o.m_hndl));
        }


        public void copy(IDisplayInfo o)
        {
            IDisplayInfoC_copy(m_hndl, o.m_hndl);
        }


        /// <summary>
        /// The native getter fills a fresh Str, which is then converted to a managed string.
        /// </summary>
        public string getData()
        {
            Str buf = new Str();
            IDisplayInfoC_getData(m_hndl, buf.m_hndl);
            return buf.ToString();
        }


        public void setData(string val)
        {
            // Wraps val in a Str before passing its handle to the native setter.
            Str buf_1 = new Str(val);
            IDisplayInfoC_setData(m_hndl, buf_1.m_hndl);
        }

    }


    public class IDisplayValueC
    {
        internal System.Runtime.InteropServices.HandleRef m_hndl;

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr IDisplayValueC_new();

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayValueC_delete(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayValueC_clear(System.Runtime.InteropServices.HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayValueC_copy(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern uint IDisplayValueC_equal(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayValueC_getData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void IDisplayValueC_setData(System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);


        /// <summary>
        /// Uses the same copy pattern as IDisplayInfoC, with an Mrcrd buffer in place of Str.
        /// </summary>
        protected IDisplayValueC(System.Runtime.InteropServices.HandleRef p)
            :this()
        {
            Mrcrd buf = new Mrcrd();
            IDisplayValueC_getData(p, buf.m_hndl);
            IDisplayValueC_setData(m_hndl, buf.m_hndl);

        }

        protected IDisplayValueC()
        {
            m_hndl = new System.Runtime.InteropServices.HandleRef(this, IDisplayValueC_new());
        }

        /// <summary>
        /// Frees the native value object when the wrapper is finalized.
        /// </summary>
        ~IDisplayValueC()
        {
            IDisplayValueC_delete(m_hndl);
        }
    }

    public class IDisplayValue : IDisplayValueC
    {
        internal IDisplayValue(System.Runtime.InteropServices.HandleRef p)
            : base(p)
        {

        }
        public IDisplayValue()
            : base()
        {
        }
        public IDisplayValue(IDisplayValue o)
            : base()
        {
            this.copy(o);
        }



        public void clear()
        {
            IDisplayValueC_clear(m_hndl);
        }


        public bool equal(IDisplayValue o)
        {
            return !(0 == IDisplayValueC_equal(m_hndl, o.m_hndl));
        }


        public void copy(IDisplayValue o)
        {
            IDisplayValueC_copy(m_hndl, o.m_hndl);
        }


        public Mrcrd getData()
        {
            // Each call returns a new Mrcrd filled by the native getter.
            Mrcrd buf = new Mrcrd();
            IDisplayValueC_getData(m_hndl, buf.m_hndl);
            return buf;
        }


        public void setData(Mrcrd val)
        {
            // Passes val's handle directly, with no managed copy. val must not be null, since its
            // m_hndl is read.
            IDisplayValueC_setData(m_hndl, val.m_hndl);
        }

    }

}
