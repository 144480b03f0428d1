/*
 * Wraps two native image-display types from lanlador.dll, a lock state and an info string. Each
 * type follows the same two-class pattern. The C class holds the HandleRef, declares the entry
 * points, allocates the native object in its constructor and frees it in its finalizer. The public
 * subclass exposes clear, equal, copy and a typed getter and setter. Its constructor from a
 * HandleRef does not adopt the given object; it allocates its own and copies the single field
 * across.
 */
using System;
using System.Runtime.InteropServices;

//------------------------------------------------------------------------------

namespace lanlador {
//------------------------------------------------------------------------------

public class IImgdisplayLockC
{
    /// <summary>
    /// Refers to the native lock that this instance owns; the finalizer below deletes it.
    /// </summary>
    internal HandleRef m_hndl;

    // protected points
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IImgdisplayLockC_new();

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayLockC_delete(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayLockC_clear(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayLockC_copy(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 IImgdisplayLockC_equal(HandleRef self, HandleRef o);

    // state

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayLockC_getState(HandleRef self, ref UInt32 buf);
    /// <summary>
    /// getState writes into a UInt32 that the caller passes by reference. setState takes 1 or 0, as
    /// chosen by the bool-based methods in IImgdisplayLock.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayLockC_setState(HandleRef self, UInt32 val);

    // protected ctors/dtor
    protected IImgdisplayLockC(HandleRef p)      : this() { UInt32 state = 0; IImgdisplayLockC_getState(p, ref state); IImgdisplayLockC_setState(m_hndl, state); }
    /// <summary>
    /// The HandleRef constructor above chains to this one and then copies only the state value from
    /// p, so p stays owned by whoever passed it in.
    /// </summary>
    protected IImgdisplayLockC()                { m_hndl = new HandleRef(this, IImgdisplayLockC_new()); }
    ~IImgdisplayLockC()                         { IImgdisplayLockC_delete(m_hndl); }
}

//------------------------------------------------------------------------------

public class IImgdisplayLock : IImgdisplayLockC
{
    // internals
    internal IImgdisplayLock(HandleRef p) : base(p) { }

    // ctors/dtor
    public IImgdisplayLock()                    { }
    /// <summary>
    /// The base constructor has already allocated a native lock, so copy only overwrites its
    /// contents. The new lock does not share o's native object.
    /// </summary>
    public IImgdisplayLock(IImgdisplayLock o)   { copy(o); }

    // public API -- simple

    public void clear()                         { IImgdisplayLockC_clear(m_hndl); }
    /// <summary>
    /// Native nonzero maps to true. The same rule applies to getState below.
    /// </summary>
    public bool equal(IImgdisplayLock o)        { return IImgdisplayLockC_equal(m_hndl, o.m_hndl) == 0 ? false : true; }
    public void copy(IImgdisplayLock o)         { IImgdisplayLockC_copy(m_hndl, o.m_hndl); }

    // state

    public bool getState()                      { UInt32 val = 0; IImgdisplayLockC_getState(m_hndl, ref val); return val == 0 ? false : true; }
    /// <summary>
    /// The cast makes both branches of the conditional a UInt32: true is passed as 1 and false as
    /// 0.
    /// </summary>
    public void setState(bool val)              { IImgdisplayLockC_setState(m_hndl, val ? 1 : (UInt32)0); }
}

//------------------------------------------------------------------------------

public class IImgdisplayInfoC
{
    /// <summary>
    /// Refers to the native info object that this instance owns; the finalizer below deletes it.
    /// </summary>
    internal HandleRef m_hndl;

    // protected points
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr IImgdisplayInfoC_new();

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayInfoC_delete(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayInfoC_clear(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayInfoC_copy(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 IImgdisplayInfoC_equal(HandleRef self, HandleRef o);

    // data

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayInfoC_getData(HandleRef self, HandleRef buf);
    /// <summary>
    /// The text travels through a Str handle in both directions. getData fills a Str that the
    /// caller provides, and setData reads from one.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void IImgdisplayInfoC_setData(HandleRef self, HandleRef val);

    // protected ctors/dtor
    protected IImgdisplayInfoC(HandleRef p)      : this() { Str val = new Str(); IImgdisplayInfoC_getData(p, val.m_hndl); IImgdisplayInfoC_setData(m_hndl, val.m_hndl); }
    /// <summary>
    /// The HandleRef constructor above chains here and then copies only the data string from p
    /// through a temporary Str, leaving p with its owner.
    /// </summary>
    protected IImgdisplayInfoC()                { m_hndl = new HandleRef(this, IImgdisplayInfoC_new()); }
    ~IImgdisplayInfoC()                         { IImgdisplayInfoC_delete(m_hndl); }
}

//------------------------------------------------------------------------------

public class IImgdisplayInfo : IImgdisplayInfoC
{
    // internals
    internal IImgdisplayInfo(HandleRef p)       : base(p) { }

    // ctors/dtor
    public IImgdisplayInfo()                    { }
    /// <summary>
    /// Allocates a separate native object through the base constructor and then copies o's data
    /// into it.
    /// </summary>
    public IImgdisplayInfo(IImgdisplayInfo o)   { copy(o); }

    // public API -- simple

    public void clear()                         { IImgdisplayInfoC_clear(m_hndl); }
    public bool equal(IImgdisplayInfo o)        { return IImgdisplayInfoC_equal(m_hndl, o.m_hndl) == 0 ? false : true; }
    public void copy(IImgdisplayInfo o)         { IImgdisplayInfoC_copy(m_hndl, o.m_hndl); }

    // data

    public string getData()                     { Str val = new Str(); IImgdisplayInfoC_getData(m_hndl, val.m_hndl); return val.ToString(); }
    /// <summary>
    /// getData fills a fresh Str and converts it to a managed string. setData builds a Str from the
    /// given string and passes its handle to the native setter.
    /// </summary>
    public void setData(string val)             { Str s = new Str(val); IImgdisplayInfoC_setData(m_hndl, s.m_hndl); }
}

//------------------------------------------------------------------------------

}

//------------------------------------------------------------------------------
