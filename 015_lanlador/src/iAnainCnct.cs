using System;
using System.Runtime.InteropServices;


namespace lanlador {


/**
 * IAnainCnct: Client of the IAnain
 */

//The callback context of the connection, holding the C# callbacks and their native counterparts
internal class IAnainCallb : CommCallb<IAnainCnct> {
  protected override short retval(IAnainCnct cnct) { return cnct.retval(); }
  
  callb_f m_cbValueC;
  cbDouble_f<IAnainCnct> m_cbValueCs;

  public unsafe IAnainCallb(cbDouble_f<IAnainCnct> value, cbVoid_f<IAnainCnct> connect, cbVoid_f<IAnainCnct> disconn, cbVoid_f<IAnainCnct> abort, cbVoid_f<IAnainCnct> open, cbVoid_f<IAnainCnct> close, cbInt16_f<IAnainCnct> respond) {
    // The native callback reads the value from the connection and passes it to the C# handler. It
    // relies on m_cnct being set before any callback fires.
    m_cbValueC = (ctxt) => { m_cbValueCs(m_cnct, m_cnct.getValue()); };
    // A no-op default means the native callback can run even when no value handler was given.
    m_cbValueCs = (IAnainCnct cnct, double val) => { }; //dummy
    @set(connect, disconn, abort, open, close, respond);
    if(value != null) m_cbValueCs = value;
  }

  /// <summary>
  /// Each native entry is made from a delegate field of this object, which stays reachable through
  /// the connection for the connection's lifetime.
  /// </summary>
  public IAnainCallbC createCallbC() { return new IAnainCallbC() { m_cbConnect = new Callb(m_cbConnectC), m_cbDisconn = new Callb(m_cbDisconnC), 
      m_cbAbort = new Callb(m_cbAbortC), m_cbOpen = new Callb(m_cbOpenC), m_cbClose = new Callb(m_cbCloseC),  m_cbRespond = new Callb(m_cbRespondC), 
      m_cbValue = new Callb(m_cbValueC) };
  }
};

/// **Low-level interface.**
/// 
///This is required for .NET wrapper to pass functions from C# into API.
public class IAnainCnctC : CommCnct {
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern IntPtr IAnainCnctC_new(ref IAnainCallbC cb);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern void IAnainCnctC_delete(HandleRef self);
  [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
  protected static extern double IAnainCnctC_getValue(HandleRef self);
}


/// **Public interface.**  

public class IAnainCnct : IAnainCnctC {
  /// <summary>
  /// These fields keep the callback delegates reachable for as long as the connection lives, so
  /// native code does not call delegates that have been collected.
  /// </summary>
  IAnainCallb m_callb; //dynamic connection context - we implement it internally!
  IAnainCallbC m_callbC; 

  public IAnainCnct(cbDouble_f<IAnainCnct> value = null, cbVoid_f<IAnainCnct> connect=null, cbVoid_f<IAnainCnct> disconn=null, cbVoid_f<IAnainCnct> abort=null, cbVoid_f<IAnainCnct> open=null, cbVoid_f<IAnainCnct> close=null, cbInt16_f<IAnainCnct> respond=null) {
    m_callb = new IAnainCallb(value, connect, disconn, abort, open, close, respond);    // internal callback structure
    // This must be set before the native connection is created, because callbacks read m_cnct.
    m_callb.m_cnct = this; //parent class
    m_callbC = m_callb.createCallbC();                     // native callback structure with all fields we need
    // The callback structure is passed by reference and is created before the native connection.
    m_hndl = new HandleRef(this, IAnainCnctC_new(ref m_callbC));
  }

  ///The native connection is deleted here
  ~IAnainCnct() { IAnainCnctC_delete(m_hndl); }

  public double getValue() { return IAnainCnctC_getValue(m_hndl); }

};

}; //namespace lanlador
