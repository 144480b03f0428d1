/*
 * Wraps a native object whose data is a Dpnt. ISheetSizeC allocates the native object when
 * constructed, keeps it in m_hndl and frees it in its finalizer. ISheetSize adds clear, equal,
 * copy and Dpnt accessors, each passing m_hndl plus any other object's handle straight to
 * lanlador.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

public class ISheetSizeC : System.Object {
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetSizeC_new ();
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetSizeC_delete (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetSizeC_clear (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetSizeC_copy (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern uint ISheetSizeC_equal (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_getData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetSizeC_getData (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);
  [DllImport ("lanlador.dll", EntryPoint="ISheetSizeC_setData", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetSizeC_setData (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);

  /// <summary>
  /// The chained parameterless constructor allocates this object first. p's data then passes
  /// through a temporary Dpnt: it is read from p into the Dpnt and then written into this object,
  /// so p is never adopted.
  /// </summary>
  protected ISheetSizeC(System.Runtime.InteropServices.HandleRef p): this () {
    var i_data_ = new lanlador.Dpnt();
    ISheetSizeC_getData (p, i_data_.m_hndl);
    ISheetSizeC_setData (m_hndl, i_data_.m_hndl);
  }

  protected ISheetSizeC () {
    // Wrapping the pointer with this as owner keeps the wrapper reachable while a native call is
    // using the handle.
    m_hndl = new System.Runtime.InteropServices.HandleRef(this, ISheetSizeC_new ());
  }

  /// <summary>
  /// The native object lives until the garbage collector finalizes this wrapper.
  /// </summary>
  ~ISheetSizeC() {
    ISheetSizeC_delete(m_hndl);
  }

  internal System.Runtime.InteropServices.HandleRef m_hndl;
}

public class ISheetSize : ISheetSizeC {
  internal ISheetSize(System.Runtime.InteropServices.HandleRef p) : base (p) {}
  public ISheetSize() : base () {}
  /// <summary>
  /// Chains implicitly to the parameterless base constructor, so a native object exists before copy
  /// runs. A null o throws NullReferenceException.
  /// </summary>
  public ISheetSize(ISheetSize o) { copy (o); }
  public void clear() { ISheetSizeC.ISheetSizeC_clear (m_hndl); }
  /// <summary>
  /// equal treats any non-zero uint from the native side as true.
  /// </summary>
  public bool equal(ISheetSize o) { return ISheetSizeC.ISheetSizeC_equal (m_hndl, o.m_hndl) != 0; }
  public void copy(ISheetSize o) { ISheetSizeC.ISheetSizeC_copy (m_hndl, o.m_hndl); }
  /// <summary>
  /// Each call constructs a new Dpnt, passes its handle as the buffer argument and returns that
  /// Dpnt.
  /// </summary>
  public Dpnt getData() {
    var buf = new Dpnt();
    ISheetSizeC.ISheetSizeC_getData (m_hndl, buf.m_hndl);
    return buf;
  }
  /// <summary>
  /// val.m_hndl is read before the call, so a null val throws NullReferenceException.
  /// </summary>
  public void setData(Dpnt val) { ISheetSizeC.ISheetSizeC_setData (m_hndl, val.m_hndl); }
}
}
