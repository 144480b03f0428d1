/*
 * Holds the shared server logic for an interface implementation built on an acceptor. It keeps one
 * PfRep per attached client in m_pfreps, keyed by the context pointer, plus a list of clients
 * whose release is memorized. The protected handlers match the acceptor callback signatures. Each
 * one looks up the client's PfRep, updates session state through the ToolComp, and answers the
 * native request with 0 or -1. Virtual hooks let a derived class supply the interface object and
 * the join, release and lock results. Optional handlers fire on the first or last client and the
 * first or last subscriber.
 */
using System;
using System.Collections.Generic;

namespace lanlador
{
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//        All Implementatios
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM

public class IfBase<Acpt, Iact> where Acpt : CommAcpt
{
  protected ToolComp m_comp;
  protected Acpt m_acpt;
  protected bool m_locked;
  protected Dictionary<long, PfRep> m_pfreps;
  protected List<PfRep> m_released;

  // Handlers
  public delegate void IfHandler(Iact iact, PfRep pfr);
  protected IfHandler m_onAbort;
  protected IfHandler m_onFirstClt;
  protected IfHandler m_onLastClt;
  protected IfHandler m_onFirstSubscr;
  protected IfHandler m_onLastSubscr;

  public IfBase(
    ToolComp comp,
    IfHandler onAbort,
    IfHandler onFirstClt,
    IfHandler onLastClt,
    IfHandler onFirstSubscr,
    IfHandler onLastSubscr
  )
  {
    m_comp = comp;
    m_locked = false;
    // Every handler starts as a no-op so it can be fired without a null check, and non-null
    // arguments replace it below.
    m_onAbort = (Iact iact, PfRep pfr) => { };
    m_pfreps = new Dictionary<long, PfRep>();
    m_released = new List<PfRep>();

    // m_acpt stays null here, so a derived class must assign it before the forwarding methods are
    // used.
    m_acpt = null;

    m_onFirstClt = (Iact iact, PfRep pfr) => { };
    m_onLastClt = (Iact iact, PfRep pfr) => { };
    m_onFirstSubscr = (Iact iact, PfRep pfr) => { };
    m_onLastSubscr = (Iact iact, PfRep pfr) => { };

    if (onAbort != null) m_onAbort = onAbort;
    if (onFirstClt != null) m_onFirstClt = onFirstClt;
    if (onLastClt != null) m_onLastClt = onLastClt;
    if (onFirstSubscr != null) m_onFirstSubscr = onFirstSubscr;
    if (onLastSubscr != null) m_onLastSubscr = onLastSubscr;
  }

  public void defer(PfRep pfr)
  {
    // The flag is set only for a non-null PfRep that belongs to this interface, and any other
    // PfRep is ignored.
    if (pfr != (Cltpctxt)null && pfr.m_iact == this) pfr.m_deferred = true;
  }

  public void error(PfRep pfr)
  {
    if (pfr != (Cltpctxt)null && pfr.m_iact == this) pfr.m_error = true;
  }

  public void respond(PfRep pfr)
  {
    if (pfr != (Cltpctxt)null && pfr.m_iact == this) {
      // Sends the PfRep's own return value as the response, then resets it for the next request.
      m_acpt.respond(pfr, pfr.retval());
      pfr.reset();
    }
  }

  // interface specific methods
  public void trace(bool on) { m_acpt.trace(on); }
  public void open() { m_acpt.open(); }
  public void close() { m_acpt.close(); }
  public string getName() { return m_acpt.getName(); }
  public bool isprovided() { return m_acpt.isprovided(); }
  public bool isopen() { return m_acpt.isopen(); }
  public bool istraced() { return m_acpt.istraced(); }

  // Connector methods
  public int setName(string name) { return m_acpt.setName(name); }
  public int provide(string name = "") { return m_acpt.provide(name); }
  public void finish()
  {
    m_acpt.finish();
  }

  public void lck()
  {
    if (!m_locked)
    {
      m_locked = true;
      // The lock state always changes, but cbLock runs only when the interface is open and has at
      // least one client.
      if (isopen() && m_pfreps.Count > 0)
        cbLock(m_locked);
    }
  }

  public void unlock()
  {
    if (m_locked)
    {
      m_locked = false;
      if (isopen() && m_pfreps.Count > 0)
        cbLock(m_locked);
    }
  }

  public bool islocked()
  {
    return m_locked;
  }

  protected bool attachreq(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      // Register next session ID with this acceptor
      PfRep pfr = new PfRep(cctxt, this);
      // The key is the entry's Int64 form, the same value findPfRep derives from a context
      // pointer. Add throws on a duplicate key, and the catch below turns that into a rejected
      // attach.
      m_pfreps.Add((Int64)pfr, pfr);
      if (m_pfreps.Count == 1)
        m_onFirstClt(ToIact(), pfr);
      return true;
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.attachreq(): Exception occured {1}", m_acpt.getName(), ex);
    }
    return false;
  }

  protected void detach(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      // Remove session from map
      PfRep pfr = findPfRep(cctxt);
      ondetach(pfr);
      // Count is checked before the removal, so with one client left the last-client handler fires
      // and the map then becomes empty.
      if (m_pfreps.Count == 1)
        m_onLastClt(ToIact(), pfr);
      pfr.m_iact = null;
      m_pfreps.Remove(pfr);
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.detach(): Exception occured {1}", m_acpt.getName(), ex);
    }
  }

  protected void abort(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      PfRep pfr = findPfRep(cctxt);
      onabort(pfr);
      pfr.reset();
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.abort(): Exception occured {1}", m_acpt.getName(), ex);
    }
  }

  protected void join(Acpt acpt, Cltpctxt cctxt, ulong sctxt)
  {
    try
    {
      PfRep pfr = findPfRep(cctxt);
      // A client already holding a different session is refused. For example, a PfRep with m_sctxt
      // 5 asking to join 7 gets -1, while a value of 0 or a repeat of 5 proceeds.
      if (pfr.m_sctxt != 0 && pfr.m_sctxt != sctxt)
      {
        m_acpt.respond(cctxt, (-1));
        return;
      }
      m_comp.acquireSession(this, pfr, sctxt);
      // The results are set before the response so they are ready when the client receives 0.
      join_setres(cctxt);
      m_acpt.respond(cctxt, 0);
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.join(): Exception occured {1}", m_acpt.getName(), ex);
      // Any failure, including an unknown context in findPfRep, is logged and still answered with
      // -1.
      m_acpt.respond(cctxt, (-1));
    }
  }

  protected void leave(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      PfRep pfr = findPfRep(cctxt);
      m_comp.releaseSession(this, pfr);
      pfr.reset();
      m_acpt.respond(cctxt, 0);
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.leave(): Exception occured {1}", m_acpt.getName(), ex);
      m_acpt.respond(cctxt, (-1));
    }
  }

  protected void release(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      PfRep pfr = findPfRep(cctxt);
      onrelease(pfr);
      release_setres(cctxt);
      pfr.reset();
      m_acpt.respond(cctxt, 0);
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.release(): Exception occured {1}", m_acpt.getName(), ex);
      m_acpt.respond(cctxt, (-1));
    }
  }

  protected void suppress(Acpt acpt, Cltpctxt cctxt)
  {
    try
    {
      PfRep pfr = findPfRep(cctxt);
      onsuppress(pfr);
      pfr.reset();
      m_acpt.respond(cctxt, 0);
    }
    catch (Exception ex)
    {
      System.Console.WriteLine("{0}.suppress(): Exception occured {1}", m_acpt.getName(), ex);
      m_acpt.respond(cctxt, (-1));
    }
  }

  protected virtual Iact ToIact()
  {
    return default(Iact);
  }

  protected virtual void join_setres(Cltpctxt cctxt) { }
  protected virtual void release_setres(Cltpctxt cctxt) { }
  protected virtual void cbLock(bool val) { }

  protected virtual void ondetach(PfRep pfr)
  {
    // Reset memorization -> full detach. Release all views
    onsuppress(pfr);
    onabort(pfr);
    m_comp.releaseSession(this, pfr);
  }

  protected virtual void onabort(PfRep pfr)
  {
    // Eventual activities in response to abort, e.g. undoing
    m_onAbort(ToIact(), pfr);

    // Undo aborted session. Hope the component can do something reasonable
    m_comp.releaseSession(this, pfr);
  }

  protected virtual void onrelease(PfRep pfr)
  {
    if (!pfr.m_released)
    {
      pfr.m_released = true;
      m_released.Add(pfr);
      // Only the first memorized release fires the first-subscriber handler, and the m_released
      // flag ignores repeats from the same client.
      if (m_released.Count == 1)
        m_onFirstSubscr(ToIact(), pfr);
    }
  }

  protected virtual void onsuppress(PfRep pfr)
  {
    if (pfr.m_released)
    {
      // Release memorization
      if (m_released.Count == 1)
        m_onLastSubscr(ToIact(), pfr);
      m_released.Remove(pfr);
      pfr.m_released = false;
    }
  }

  protected PfRep findPfRep(Cltpctxt cctxt)
  {
    // The context converts to Int64 for the lookup. An unknown context throws, and the calling
    // handlers catch it.
    PfRep pfr = m_pfreps[cctxt];
    return pfr;
  }
}
} // namespace lanlador
