/*
 * Declares the lanlador.dll entry points for the year-month-day type and owns the native object
 * behind each wrapper. Each instance keeps one native pointer in m_hndl, either made by
 * YmddateC_new or handed in through the IntPtr constructor. The finalizer frees that pointer with
 * YmddateC_delete when the garbage collector reclaims the wrapper. Ymddate calls these protected
 * imports and passes m_hndl as the first argument.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
    public class YmddateC
    {
        /// <summary>
        /// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable for
        /// the length of each call and the finalizer cannot free the object while a call is still
        /// using it.
        /// </summary>
        internal HandleRef m_hndl;
        /// <summary>
        /// The year is passed as UInt16 while month and day are single bytes; these widths must
        /// match the native export.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr YmddateC_new(UInt16 y, byte m, byte d);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void YmddateC_delete(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt16 YmddateC_getyear(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern byte YmddateC_getmonth(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern byte YmddateC_getday(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void YmddateC_setyear(HandleRef self, UInt16 y);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void YmddateC_setmonth(HandleRef self, byte m);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void YmddateC_setday(HandleRef self, byte d);

        /// <summary>
        /// The three copy imports bind to one export name; the first argument is the destination
        /// and the second the source, with void* standing in for raw memory on either side.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void YmddateC_copy(HandleRef self, HandleRef d);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void YmddateC_copy(HandleRef self, void* d);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void YmddateC_copy(void* self, HandleRef d);

        /// <summary>
        /// Returns nonzero when the two dates match; Ymddate converts this with != 0.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 YmddateC_equal(HandleRef self, HandleRef d);


        /// <summary>
        /// Stores p as given, with no copy and no check, so this wrapper deletes it when finalized.
        /// </summary>
        protected YmddateC(IntPtr p)
        {
            m_hndl = new HandleRef(this, p);
        }
        protected YmddateC(UInt16 y, byte m, byte d)
        {
            m_hndl = new HandleRef(this, YmddateC_new(y, m, d));
        }
        /// <summary>
        /// Runs only when the garbage collector finalizes the wrapper, on the finalizer thread, so
        /// the point at which the native date is freed cannot be predicted.
        /// </summary>
        ~YmddateC()
        {
            YmddateC_delete(m_hndl);
        }
    }
}
