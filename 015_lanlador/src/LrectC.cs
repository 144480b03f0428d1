/*
 * Declares the lanlador.dll entry points for the integer rectangle and owns the native object
 * behind each wrapper. A wrapper gets its pointer from LrectC_new or from a pointer passed in,
 * keeps it in m_hndl, and frees it with LrectC_delete in the finalizer. Lrect forwards each public
 * operation to one of these imports, passing m_hndl first. Imports that return IntPtr hand back a
 * native object. Lrect wraps rectangle results in new wrappers that take over deleting them, and
 * passes point results to Lpnt.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
    public class LrectC
    {
        /// <summary>
        /// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable for
        /// the length of each call and the finalizer cannot free the object while a call is still
        /// using it.
        /// </summary>
        internal HandleRef m_hndl;
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_new(int l, int t, int r, int b);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_delete(HandleRef self);

        /// <summary>
        /// The three copy imports bind to one export name; the first argument is the destination
        /// and the second the source, with void* used where one side is raw memory rather than a
        /// wrapper.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_copy(HandleRef self, HandleRef r);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void LrectC_copy(HandleRef self, void* r);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void LrectC_copy(void* self, HandleRef r);

        /// <summary>
        /// Yes-or-no queries return UInt32, with nonzero meaning true; Lrect converts each one with
        /// != 0.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_equal(HandleRef self, HandleRef r);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_empty(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_left(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_top(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_right(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_bottom(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_width(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 LrectC_height(HandleRef self);

        /// <summary>
        /// Each of these returns a pointer to a native object rather than a value; Lrect passes the
        /// size and center results to the Lpnt constructor.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_lefttop(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_rightbottom(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_size(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_center(HandleRef self);


        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_inside(HandleRef self, HandleRef p);

        /// <summary>
        /// Single-axis tests; Lrect.inside(x, y) calls the x test first and skips the y test when
        /// it fails.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_inside_x(HandleRef self, Int32 x);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_inside_y(HandleRef self, Int32 y);


        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 LrectC_subrect(HandleRef self, HandleRef r);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_normalize(HandleRef self);


        /// <summary>
        /// The point and x/y forms are separate exports, shift and shift_xy; Lrect presents them as
        /// overloads of one method.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_shift(HandleRef self, HandleRef p);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_shift_xy(HandleRef self, Int32 x, Int32 y);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_inflate(HandleRef self, HandleRef p);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_inflate_xy(HandleRef self, Int32 x, Int32 y);

        /// <summary>
        /// These return void, so any result can only land in self; Lrect then returns the same
        /// wrapper.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_mul(HandleRef self, Int32 c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_clip(HandleRef self, HandleRef r);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void LrectC_extend(HandleRef self, HandleRef r);

        /// <summary>
        /// Each returns a new native rectangle, which Lrect wraps so that the new wrapper's
        /// finalizer deletes it.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_scale(HandleRef self, Int32 c);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_intersect(HandleRef self, HandleRef r); //& 

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr LrectC_union(HandleRef self, HandleRef r);  //|

        /// <summary>
        /// Stores p as given, with no copy and no check, so this wrapper deletes it when finalized.
        /// </summary>
        protected LrectC(IntPtr p)
        {
            m_hndl = new HandleRef(this, p);
        }
        /// <summary>
        /// Creates a fresh native rectangle from the four edges; Lrect() reaches this with all
        /// zeros.
        /// </summary>
        protected LrectC(Int32 l, Int32 t, Int32 r, Int32 b)
        {
            m_hndl = new HandleRef(this, LrectC_new(l, t, r, b));
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the wrapper, on the finalizer thread, so
        /// the point at which the native rectangle is freed cannot be predicted.
        /// </summary>
        ~LrectC()
        {
            LrectC_delete(m_hndl);
        }
    }
}
