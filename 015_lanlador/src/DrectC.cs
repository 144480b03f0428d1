/*
 * Declares the lanlador.dll entry points for native rectangles and owns the native object behind
 * each managed instance. Every function takes the rect's handle first and uses the Cdecl calling
 * convention. Native results of type UInt32 stand for booleans. Results of type IntPtr are newly
 * created native objects, which the caller must wrap. A constructor either allocates a new native
 * rect or adopts a pointer it is given, and the finalizer deletes that native rect when the
 * managed object is collected.
 */
using System;
using System.Runtime.InteropServices;

//------------------------------------------------------------------------------

namespace lanlador {
//------------------------------------------------------------------------------

public class DrectC
{
    /// <summary>
    /// Pairs the native pointer with this object. As a result, the wrapper cannot be collected and
    /// finalized while a native call that received this handle is still running.
    /// </summary>
    internal HandleRef m_hndl;

    // protected points
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_new(double l, double t, double r, double b);

    /// <summary>
    /// Frees the native rect. The finalizer below is the only caller.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_delete(HandleRef self);

    /// <summary>
    /// This overload copies between two wrapped rects; the other two let Drect copy from raw memory
    /// or into it.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_copy(HandleRef self, HandleRef r);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern unsafe void DrectC_copy(void* self, HandleRef r);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern unsafe void DrectC_copy(HandleRef self, void* r);

    /// <summary>
    /// Each UInt32 result here and below is read as true when it is nonzero and false when it is
    /// zero.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_equal(HandleRef self, HandleRef r);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_empty(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_left(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_top(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_right(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_bottom(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_width(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern double DrectC_height(HandleRef self);

    /// <summary>
    /// These return pointers to newly created native objects, which the caller takes ownership of
    /// by wrapping them.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_lefttop(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_rightbottom(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_size(HandleRef self);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_center(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_inside(HandleRef self, HandleRef p);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_inside_x(HandleRef self, double x);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_inside_y(HandleRef self, double y);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern UInt32 DrectC_subrect(HandleRef self, HandleRef r);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_normalize(HandleRef self);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_shift(HandleRef self, HandleRef p);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_shift_xy(HandleRef self, double x, double y);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_inflate(HandleRef self, HandleRef p);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_inflate_xy(HandleRef self, double x, double y);

    /// <summary>
    /// mul scales this rect in place, whereas DrectC_scale returns a new native rect and leaves
    /// this one unchanged.
    /// </summary>
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_mul(HandleRef self, double c);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_clip(HandleRef self, HandleRef r);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern void DrectC_extend(HandleRef self, HandleRef r);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_scale(HandleRef self, double c);

    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_intersect(HandleRef self, HandleRef r);
    [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    protected static extern IntPtr DrectC_union(HandleRef self, HandleRef r);

    // protected ctors/dtor
    protected DrectC(IntPtr p)                  { m_hndl = new HandleRef(this, p); }
    /// <summary>
    /// Allocates a new native rect from the four coordinates and takes ownership of it.
    /// </summary>
    protected DrectC(double l, double t, double r, double b) { m_hndl = new HandleRef(this, DrectC_new(l, t, r, b)); }
    /// <summary>
    /// Runs on the finalizer thread at an unpredictable time. This is the only place the native
    /// rect is freed.
    /// </summary>
    ~DrectC()                                   { DrectC_delete(m_hndl); }
}

//------------------------------------------------------------------------------

}

//------------------------------------------------------------------------------
