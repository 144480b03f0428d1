/*
 * Wraps a native object whose items are an Mstr. ISheetStateC creates the native object in its
 * constructor and deletes it in its finalizer, holding it in m_hndl. ISheetState offers clear,
 * equal, copy and item accessors that forward that handle, with another wrapper's handle where
 * needed, to lanlador.dll. Items move between objects by handle, not as managed values.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {

public class ISheetStateC : System.Object {
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_new", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern System.IntPtr ISheetStateC_new ();
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_delete", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetStateC_delete (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_clear", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetStateC_clear (System.Runtime.InteropServices.HandleRef self);
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_copy", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetStateC_copy (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_equal", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern uint ISheetStateC_equal (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef o);
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_getItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetStateC_getItems (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef buf);
  [DllImport ("lanlador.dll", EntryPoint="ISheetStateC_setItems", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
  protected static extern void ISheetStateC_setItems (System.Runtime.InteropServices.HandleRef self, System.Runtime.InteropServices.HandleRef val);

  /// <summary>
  /// Always creates a new native object through this(). The items are then moved from p into it
  /// through a temporary Mstr, so the wrapper owns only its own object and leaves p to its owner.
  /// </summary>
  protected ISheetStateC(System.Runtime.InteropServices.HandleRef p): this () {
    var i_items_ = new lanlador.Mstr();
    ISheetStateC_getItems (p, i_items_.m_hndl);
    ISheetStateC_setItems (m_hndl, i_items_.m_hndl);
  }

  protected ISheetStateC () {
    // The HandleRef keeps this wrapper alive for the length of any native call made with m_hndl.
    m_hndl = new System.Runtime.InteropServices.HandleRef(this, ISheetStateC_new ());
  }

  /// <summary>
  /// Frees the native object when the wrapper is finalized; no other code here frees it.
  /// </summary>
  ~ISheetStateC() {
    ISheetStateC_delete(m_hndl);
  }

  internal System.Runtime.InteropServices.HandleRef m_hndl;
}

public class ISheetState : ISheetStateC {
  internal ISheetState(System.Runtime.InteropServices.HandleRef p) : base (p) {}
  public ISheetState() : base () {}
  /// <summary>
  /// The base constructor runs first, allocating m_hndl, so copy has a valid target. A null o
  /// throws NullReferenceException.
  /// </summary>
  public ISheetState(ISheetState o) { copy (o); }
  public void clear() { ISheetStateC.ISheetStateC_clear (m_hndl); }
  /// <summary>
  /// A non-zero uint from the native comparison means equal; zero means not equal.
  /// </summary>
  public bool equal(ISheetState o) { return ISheetStateC.ISheetStateC_equal (m_hndl, o.m_hndl) != 0; }
  public void copy(ISheetState o) { ISheetStateC.ISheetStateC_copy (m_hndl, o.m_hndl); }
  /// <summary>
  /// A new Mstr is built on each call, its handle is given to the native getter as the buffer, and
  /// that Mstr is returned.
  /// </summary>
  public Mstr getItems() {
    var buf = new Mstr();
    ISheetStateC.ISheetStateC_getItems (m_hndl, buf.m_hndl);
    return buf;
  }
  /// <summary>
  /// Passes val's handle directly, so val must not be null.
  /// </summary>
  public void setItems(Mstr val) { ISheetStateC.ISheetStateC_setItems (m_hndl, val.m_hndl); }
}
}
