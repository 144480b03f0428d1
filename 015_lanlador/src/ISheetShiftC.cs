/*
 * Wraps a native object holding one double. ISheetShiftC owns the pointer in m_hndl: it allocates
 * it when constructed and frees it in the finalizer. ISheetShift exposes clear, equal, copy and
 * the double getter and setter, each a direct native call on that handle.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

public class ISheetShiftC : System.Object {
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetShiftC_new ();
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetShiftC_delete (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetShiftC_clear (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetShiftC_copy (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern uint ISheetShiftC_equal (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_getData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetShiftC_getData (System.Runtime.InteropServices.HandleRef self, ref double buf);
  [DllImport ("lanlador.dll", EntryPoint="ISheetShiftC_setData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetShiftC_setData (System.Runtime.InteropServices.HandleRef self, double val);

  /// <summary>
  /// Allocates its own native object first, then copies the double out of p into it, so this
  /// wrapper never aliases or frees p's object. Example: if p holds 2.5, the new object also holds
  /// 2.5.
  /// </summary>
  protected ISheetShiftC(System.Runtime.InteropServices.HandleRef p): this () {
    var i_data_ = new double();
    ISheetShiftC_getData (p, ref i_data_);
    ISheetShiftC_setData (m_hndl, i_data_);
  }

  protected ISheetShiftC () {
    // HandleRef ties the pointer to this wrapper, so the wrapper cannot be collected, nor its
    // finalizer run, during a native call that uses the handle.
    m_hndl = new System.Runtime.InteropServices.HandleRef(this, ISheetShiftC_new ());
  }

  /// <summary>
  /// Release is tied to garbage collection: the native object is freed only when this finalizer
  /// runs.
  /// </summary>
  ~ISheetShiftC() {
    ISheetShiftC_delete(m_hndl);
  }

  internal System.Runtime.InteropServices.HandleRef m_hndl;
}

public class ISheetShift : ISheetShiftC {
  internal ISheetShift(System.Runtime.InteropServices.HandleRef p) : base (p) {}
  public ISheetShift() : base () {}
  /// <summary>
  /// The parameterless base constructor runs implicitly first, so m_hndl is valid before copy
  /// writes o's value into it. A null o throws NullReferenceException when o.m_hndl is read.
  /// </summary>
  public ISheetShift(ISheetShift o) { copy (o); }
  public void clear() { ISheetShiftC.ISheetShiftC_clear (m_hndl); }
  /// <summary>
  /// The native result is a uint; any non-zero value means equal.
  /// </summary>
  public bool equal(ISheetShift o) { return ISheetShiftC.ISheetShiftC_equal (m_hndl, o.m_hndl) != 0; }
  public void copy(ISheetShift o) { ISheetShiftC.ISheetShiftC_copy (m_hndl, o.m_hndl); }
  /// <summary>
  /// The native call writes into a local through a ref argument, and that value is returned.
  /// </summary>
  public double getData() {
    var buf = new double();
    ISheetShiftC.ISheetShiftC_getData (m_hndl, ref buf);
    return buf;
  }
  public void setData(double val) { ISheetShiftC.ISheetShiftC_setData (m_hndl, val); }
}
}
