/*
 * Wraps a native sheet-list object whose item list is exchanged as an Mstr. ISheetListC creates
 * the native object in its constructor and frees it in its finalizer. ISheetList adds clear,
 * equality, copy and item-list access, and each of these is a single native call on m_hndl.
 */
using System.Runtime.InteropServices;

namespace lanlador
{

public class ISheetListC
{
    internal HandleRef m_hndl;

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern System.IntPtr ISheetListC_new();

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetListC_delete(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetListC_clear(HandleRef self);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetListC_copy(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern uint ISheetListC_equal(HandleRef self, HandleRef o);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetListC_getItemlist(HandleRef self, HandleRef buf);

    [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
    protected static extern void ISheetListC_setItemlist(HandleRef self, HandleRef val);

    /// <summary>
    /// Runs the default constructor first, so a new native object exists. It then reads the item
    /// list from p into a temporary Mstr and writes that list into the new object.
    /// </summary>
    protected ISheetListC(HandleRef p): this()
    {
        Mstr pval1; 

        pval1 = new Mstr();

        ISheetListC_getItemlist(p, pval1.m_hndl);

        ISheetListC_setItemlist(m_hndl, pval1.m_hndl);
    }

    protected ISheetListC()
    {
        m_hndl = new HandleRef(this, ISheetListC_new());
    }

    ~ISheetListC()
    {
        ISheetListC_delete(m_hndl);
    }
}

public class ISheetList: ISheetListC
{
    internal ISheetList(HandleRef p): base(p)
    {

    }

    public ISheetList()
    {

    }

    /// <summary>
    /// The base default constructor runs first, so copy writes into a freshly allocated native
    /// object.
    /// </summary>
    public ISheetList(ISheetList o)
    {
        copy(o);
    }

    public void clear()
    {
        ISheetListC_clear(m_hndl);
    }

    /// <summary>
    /// The native call returns a uint, and any nonzero value means equal.
    /// </summary>
    public bool equal(ISheetList o)
    {
        return ISheetListC_equal(m_hndl, o.m_hndl) != 0;
    }

    public void copy(ISheetList o)
    {
        ISheetListC_copy(m_hndl, o.m_hndl);
    }

    /// <summary>
    /// Returns a new Mstr filled from the native list on each call.
    /// </summary>
    public Mstr getItemlist()
    {
        Mstr val = new Mstr();

        ISheetListC_getItemlist(m_hndl, val.m_hndl);

        return val;
    }

    public void setItemlist(Mstr val)
    {
        ISheetListC_setItemlist(m_hndl, val.m_hndl);
    }
}

}
