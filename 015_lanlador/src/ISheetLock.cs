/*
 * Wraps a native sheet-lock object holding one boolean state, which is passed to native code as a
 * uint. ISheetLockC creates the native object in its constructor and frees it in its finalizer.
 * ISheetLock adds clear, equality, copy and state access, and each of these is a single native
 * call on m_hndl.
 */
using System.Runtime.InteropServices;

namespace lanlador
{

public class ISheetLockC
{
    internal HandleRef m_hndl;

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern System.IntPtr ISheetLockC_new();

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetLockC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetLockC_clear(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetLockC_copy(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint ISheetLockC_equal(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetLockC_getState(HandleRef self, ref uint buf);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetLockC_setState(HandleRef self, uint val);

    /// <summary>
    /// The default constructor allocates a new native object first. The state is then read from p
    /// into a local uint and stored into that new object.
    /// </summary>
    protected ISheetLockC(HandleRef p): this()
    {
        uint state = 0;

        ISheetLockC_getState(p, ref state);

        ISheetLockC_setState(m_hndl, state);
    }

    protected ISheetLockC()
    {
        m_hndl = new HandleRef(this, ISheetLockC_new());
    }

    ~ISheetLockC()
    {
        ISheetLockC_delete(m_hndl);
    }
}

public class ISheetLock: ISheetLockC
{
    internal ISheetLock(HandleRef p): base(p)
    {

    }

    public ISheetLock()
    {

    }

    /// <summary>
    /// The base default constructor runs first, so copy writes into a freshly allocated native
    /// object.
    /// </summary>
    public ISheetLock(ISheetLock o)
    {
        copy(o);
    }

    public void clear()
    {
        ISheetLockC_clear(m_hndl);
    }

    public bool equal(ISheetLock o)
    {
        return ISheetLockC_equal(m_hndl, o.m_hndl) != 0;
    }

    public void copy(ISheetLock o)
    {
        ISheetLockC_copy(m_hndl, o.m_hndl);
    }

    /// <summary>
    /// The native state comes back as a uint, and any nonzero value maps to true.
    /// </summary>
    public bool getState()
    {
        uint state = 0;

        ISheetLockC_getState(m_hndl, ref state);

        return state != 0;
    }

    /// <summary>
    /// true is stored as 1 and false as 0.
    /// </summary>
    public void setState(bool val)
    {
        ISheetLockC_setState(m_hndl, (val)? 1U: 0U);
    }
}

}
