/*
 * Wraps a native component object behind managed classes and adds reference-counted tool sessions
 * on top. CompBaseC owns the native handle: its constructor creates the native object and its
 * finalizer deletes it. CompBase forwards run, halt, name, running-state and queue queries to that
 * handle. ToolComp keeps a dictionary of Session objects keyed by a context id and binds each
 * PfRep to at most one of them. A session is created on the first join and removed once its last
 * member leaves.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
   //
   // generic component (raw)
   //
   public class CompBaseC
   {
      /// <summary>
      /// Native handle for this component; the HandleRef also keeps this wrapper reachable for the
      /// length of each native call.
      /// </summary>
      internal HandleRef m_hndl;

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr CompBaseC_new(HandleRef name);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void CompBaseC_delete(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void CompBaseC_run(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern void CompBaseC_halt(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr CompBaseC_getName(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern uint CompBaseC_isRunning(HandleRef self);

      [DllImport("lanlador.dll", CallingConvention=CallingConvention.Cdecl)]
      protected static extern IntPtr CompBaseC_getQueue(HandleRef self);

      protected CompBaseC(Str name)
      {
	 // The native object is created from the Str's handle, and this wrapper owns the returned
	 // pointer until the finalizer deletes it.
	 m_hndl = new HandleRef(this, CompBaseC_new(name.m_hndl));
      }
      ~CompBaseC()
      {
	 CompBaseC_delete(m_hndl);
      }
   }

   //
   // generic component
   //
   public class CompBase : CompBaseC
   {
      public CompBase(Str name) : base(name) { }
      public CompBase(string name) : this(new Str(name)) { }
      public CompBase run()
      {
         // Returns this, so calls can be chained, as in comp.run().isRunning().
         CompBaseC_run(m_hndl);
         return this;
      }
      public CompBase halt()
      {
         CompBaseC_halt(m_hndl);
         return this;
      }
      public string getName()
      {
	 // The native name pointer is wrapped in a Str and converted to a managed string.
	 Str s = new Str(CompBaseC_getName(m_hndl));
         return s.ToString();
      }
      public bool isRunning()
      {
         // Any nonzero native result counts as running.
         return CompBaseC_isRunning(m_hndl)!=0;
      }
      public Commque getQueue()
      {
	 return new Commque(CompBaseC_getQueue(m_hndl));
      }
   }

   //
   // common base for tool components (stateful tools)
   //
   public class ToolComp : CompBase
   {
      /// <summary>
      /// Maps a session context id to its shared Session, which holds the count of PfReps currently
      /// joined to that context.
      /// </summary>
      private System.Collections.Generic.Dictionary<UInt64, Session> m_smap;

      /// <summary>
      /// Binds pfr to the session for sctxt and returns 0, or returns -1 without changes when pfr
      /// already holds a nonzero context. The Session is created lazily through the overridable
      /// createSession, its count is raised, and then onJoinSession runs.
      /// </summary>
      internal int acquireSession(object iact, PfRep pfr, UInt64 sctxt)
      {
	 if (pfr.m_sctxt!=0) return -1;
	 if (!m_smap.ContainsKey(sctxt)) {
	    m_smap[sctxt] = createSession();
	 }
	 pfr.m_sctxt = sctxt;
	 m_smap[sctxt].acquire();
	 onJoinSession(m_smap[sctxt],iact,pfr);
	 return 0;
      }
      /// <summary>
      /// Does nothing when pfr has no context. onLeaveSession runs while pfr is still bound, and
      /// only then is pfr cleared. The entry is removed once the count reaches zero: with two
      /// members on context 5, the first release leaves a count of 1 and the second removes key 5.
      /// </summary>
      internal void releaseSession(object iact, PfRep pfr)
      {
	 UInt64 sctxt = pfr.m_sctxt;
	 if (sctxt==0) return;
	 onLeaveSession(m_smap[sctxt],iact,pfr);
	 pfr.m_sctxt = 0;
	 if (m_smap[sctxt].release()) m_smap.Remove(sctxt);
      }

      virtual protected Session createSession()
      {
	 return new Session();
      }

      protected Session getSession(PfRep pfr)
      {
	 // Returns null for an unbound pfr; otherwise it looks the session up by the context stored in
	 // pfr.
	 return (pfr.m_sctxt!=0 ? m_smap[pfr.m_sctxt] : null);
      }

      virtual protected void onJoinSession(Session ssn, object iact, PfRep pfr) { }
      virtual protected void onLeaveSession(Session ssn, object iact, PfRep pfr) { }

      public ToolComp(string name) : base(name)
      {
         m_smap = new System.Collections.Generic.Dictionary<UInt64, Session>();
      }

      protected class Session
      {
	 uint m_refcnt;

	 public Session()
	 {
	    m_refcnt = 0;
	 }
	 public void acquire()
	 {
            m_refcnt++;
	 }
	 public bool release()
	 {
            if (m_refcnt==0) return false;
	    // At a count of zero this returns false instead of wrapping the unsigned counter.
	    // Otherwise it decrements and reports whether the count has just reached zero.
	    return (--m_refcnt == 0);
	 }
	 public uint Refcount()
	 {
	    return m_refcnt;
	 }
      }
   }
}
