/*
 * Client side of the Strdisplay interface. It wraps a native connector that delivers its events to
 * optional managed callbacks, and exposes join, leave, release and suppress requests that return
 * the native status code. The results of join and release are read back afterwards through the
 * readres methods. The lock, info and value handles are fetched once at construction.
 */
using System.Runtime.InteropServices;

namespace lanlador
{
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//         Message Server
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM

public class IStrdisplayCnct: IStrdisplayCnctC
{
  private IStrdisplayCallb m_callb;
  private IStrdisplayCallbC m_callbC;

  private HandleRef m_lock;
  private HandleRef m_info;
  private HandleRef m_value;


  public IStrdisplayCnct(
    cbVoid_f<IStrdisplayCnct> lck = null,
    cbVoid_f<IStrdisplayCnct> info = null,
    cbVoid_f<IStrdisplayCnct> value = null,
    cbVoid_f<IStrdisplayCnct> connect = null,
    cbVoid_f<IStrdisplayCnct> disconn = null,
    cbVoid_f<IStrdisplayCnct> abort = null,
    cbVoid_f<IStrdisplayCnct> open = null,
    cbVoid_f<IStrdisplayCnct> close = null,
    cbInt16_f<IStrdisplayCnct> respond = null
  )
  {
    m_callb = new IStrdisplayCallb(lck, info, value, connect, disconn, abort, open, close, respond);
    m_callb.m_cnct = this;
    m_callbC = m_callb.createCallbC();
    m_hndl = new HandleRef(this, IStrdisplayCnctC_new(ref m_callbC));

    // These handles are looked up only after the native object exists. Each get method wraps the
    // same stored handle in a new object.
    m_lock = new HandleRef(this, IStrdisplayCnctC_getLock(m_hndl));
    m_info = new HandleRef(this, IStrdisplayCnctC_getInfo(m_hndl));
    m_value = new HandleRef(this, IStrdisplayCnctC_getValue(m_hndl));
  }

  ~IStrdisplayCnct()
  {
    IStrdisplayCnctC_delete(m_hndl);
  }

  public int join(ulong sctxt)
  {
    return IStrdisplayCnctC_join(m_hndl, sctxt);
  }

  public int leave()
  {
    return IStrdisplayCnctC_leave(m_hndl);
  }

  public int release()
  {
    return IStrdisplayCnctC_release(m_hndl);
  }

  public int suppress()
  {
    return IStrdisplayCnctC_suppress(m_hndl);
  }

  public void join_readres(ref bool lck)
  {
    uint lck_i = 0;
    IStrdisplayCnctC_join_readres(m_hndl, ref lck_i);
    // The native side writes a uint, and any non-zero value becomes true.
    lck = (lck_i != 0);
  }

  public void release_readres(ref string info, ref string value)
  {
    // Empty Str objects are handed to native code to be filled, then copied into the ref strings.
    Str info_s = new Str();
    Str value_s = new Str();
    IStrdisplayCnctC_release_readres(m_hndl, info_s.m_hndl, value_s.m_hndl);
    info = info_s.ToString();
    value = value_s.ToString();
  }

  public IStrdisplayLock getLock()
  {
    return new IStrdisplayLock(m_lock);
  }

  public IStrdisplayInfo getInfo()
  {
    return new IStrdisplayInfo(m_info);
  }

  public IStrdisplayValue getValue()
  {
    return new IStrdisplayValue(m_value);
  }

}

} // namespace lanlador
