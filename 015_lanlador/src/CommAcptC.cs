/*
 * Declares the native entry points shared by every acceptor and exposes them as instance methods
 * that forward to the native object held in m_hndl. The base class only imports the functions, and
 * the derived class converts managed values on the way. Booleans go out as 1 or 0, and strings are
 * wrapped in Str objects whose handles are passed. Returned char pointers and uint flags come back
 * as a string and bools. m_hndl is not assigned here, so a subclass must set it before any method
 * is called.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
//
//         Root class for Acceptor implementations
//
//MMMMMMMMMMMMMMMMMMMMMMMMMMMM
public class CommAcptC
{
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommAcptC_trace(HandleRef self, uint on);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommAcptC_open(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommAcptC_close(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommAcptC_respond(HandleRef self, IntPtr cctxt, short retval);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr /* char* */ CommAcptC_getName(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint /* bool* */ CommAcptC_isprovided(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint /* bool* */ CommAcptC_isopen(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern uint /* bool* */ CommAcptC_istraced(HandleRef self);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern int CommAcptC_setName(HandleRef self, HandleRef name);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern int CommAcptC_provide(HandleRef self, HandleRef name);

  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void CommAcptC_finish(HandleRef self);
}

public class CommAcpt: CommAcptC
{
  protected HandleRef m_hndl;

  public void trace(bool on)
  {
    CommAcptC_trace(m_hndl, (uint)(on ? 1 : 0));
  }

  public void open()
  {
    CommAcptC_open(m_hndl);
  }

  public void close()
  {
    CommAcptC_close(m_hndl);
  }

  public void respond(Cltpctxt cctxt, short retval)
  {
    // cctxt reaches native code through its implicit IntPtr conversion, which passes the raw
    // context pointer.
    CommAcptC_respond(m_hndl, cctxt, retval);
  }

  // Get methods
  static protected IntPtr NULL = new IntPtr(0);

  public string getName()
  {
    // The native name pointer is wrapped in a Str and copied out as a managed string.
    Str name = new Str(CommAcptC_getName(m_hndl));
    return name.ToString();
  }

  public bool isprovided()
  {
    uint val = CommAcptC_isprovided(m_hndl);
    // Any non-zero flag counts as true, so 2 gives true and 0 gives false.
    return val>0;
  }

  public bool isopen()
  {
    uint val = CommAcptC_isopen(m_hndl);
    return val>0;
}

  public bool istraced()
  {
    uint val = CommAcptC_istraced(m_hndl);
    return val>0;
  }

  // Connector methods
  public int setName(string name)
  {
    Str s = new Str(name);
    return CommAcptC_setName(m_hndl, s.m_hndl);
  }

  public int provide(string name = "")
  {
    Str s = new Str(name);
    // The name is wrapped in a Str so the native side receives its handle instead of a managed
    // string. The native return code is passed back unchanged.
    return CommAcptC_provide(m_hndl, s.m_hndl);
  }

  public void finish()
  {
    CommAcptC_finish(m_hndl);
  }
}
} // namespace lanlador
