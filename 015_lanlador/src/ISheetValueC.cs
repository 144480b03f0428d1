/*
 * Wraps a native object whose items are an Mstr. ISheetValueC allocates it when constructed,
 * stores it in m_hndl and deletes it in the finalizer. ISheetValue adds clear, equal, copy and
 * item accessors that each forward m_hndl, plus the other wrapper's handle where one is involved,
 * to lanlador.dll, so data moves between objects only through native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

public class ISheetValueC : System.Object {
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetValueC_new ();
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetValueC_delete (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetValueC_clear (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetValueC_copy (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern uint ISheetValueC_equal (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_getItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetValueC_getItems (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);
  [DllImport ("lanlador.dll", EntryPoint="ISheetValueC_setItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetValueC_setItems (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);

  /// <summary>
  /// this() first allocates a separate native object. Items from p are then read into a temporary
  /// Mstr and written into that new object, so p's object is neither aliased nor freed by this
  /// wrapper.
  /// </summary>
  protected ISheetValueC(System.Runtime.InteropServices.HandleRef p): this () {
    var i_items_ = new lanlador.Mstr();
    ISheetValueC_getItems (p, i_items_.m_hndl);
    ISheetValueC_setItems (m_hndl, i_items_.m_hndl);
  }

  protected ISheetValueC () {
    // Binding the pointer to this in a HandleRef prevents collection of the wrapper while a native
    // call holds its handle.
    m_hndl = new System.Runtime.InteropServices.HandleRef(this, ISheetValueC_new ());
  }

  /// <summary>
  /// Freeing is left to the garbage collector, which runs this finalizer and deletes the native
  /// object.
  /// </summary>
  ~ISheetValueC() {
    ISheetValueC_delete(m_hndl);
  }

  internal System.Runtime.InteropServices.HandleRef m_hndl;
}

public class ISheetValue : ISheetValueC {
  internal ISheetValue(System.Runtime.InteropServices.HandleRef p) : base (p) {}
  public ISheetValue() : base () {}
  /// <summary>
  /// The implicit base() call gives this wrapper its own native object before copy fills it from o.
  /// A null o throws NullReferenceException.
  /// </summary>
  public ISheetValue(ISheetValue o) { copy (o); }
  public void clear() { ISheetValueC.ISheetValueC_clear (m_hndl); }
  /// <summary>
  /// Any non-zero uint returned by the native comparison is reported as true.
  /// </summary>
  public bool equal(ISheetValue o) { return ISheetValueC.ISheetValueC_equal (m_hndl, o.m_hndl) != 0; }
  public void copy(ISheetValue o) { ISheetValueC.ISheetValueC_copy (m_hndl, o.m_hndl); }
  /// <summary>
  /// Each call makes a new Mstr, hands its handle to the native getter as the buffer, and returns
  /// it.
  /// </summary>
  public Mstr getItems() {
    var buf = new Mstr();
    ISheetValueC.ISheetValueC_getItems (m_hndl, buf.m_hndl);
    return buf;
  }
  /// <summary>
  /// val.m_hndl is read here, so a null val throws before any native call is made.
  /// </summary>
  public void setItems(Mstr val) { ISheetValueC.ISheetValueC_setItems (m_hndl, val.m_hndl); }
}
}
