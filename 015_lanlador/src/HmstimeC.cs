/*
 * Declares the lanlador.dll entry points for the hour-minute-second type and owns the native
 * object behind each wrapper. Each instance keeps one native pointer in m_hndl, either made by
 * HmstimeC_new or handed in through the IntPtr constructor. The finalizer releases that pointer
 * with HmstimeC_delete when the garbage collector reclaims the wrapper. Hmstime calls these
 * protected imports and passes m_hndl as the first argument.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador
{
    public class HmstimeC
    {
        /// <summary>
        /// HandleRef ties the native pointer to this wrapper, so the wrapper stays reachable for
        /// the length of each call and the finalizer cannot delete the native object while a call
        /// is still using it.
        /// </summary>
        internal HandleRef m_hndl;
        /// <summary>
        /// All imports use the Cdecl convention, so each declaration must match the native export's
        /// parameter types exactly.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr HmstimeC_new(byte h, byte m, byte s);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void HmstimeC_delete(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern byte HmstimeC_gethour(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern byte HmstimeC_getminute(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern byte HmstimeC_getsecond(HandleRef self);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void HmstimeC_sethour(HandleRef self, byte h);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void HmstimeC_setminute(HandleRef self, byte m);

        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void HmstimeC_setsecond(HandleRef self, byte s);

        /// <summary>
        /// The three copy imports bind to one export name; the first argument is the destination
        /// and the second the source, with void* standing in for whichever side is raw memory
        /// rather than a wrapper.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void HmstimeC_copy(HandleRef self, HandleRef d);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void HmstimeC_copy(HandleRef self, void* d);
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected unsafe static extern void HmstimeC_copy(void* self, HandleRef d);

        /// <summary>
        /// Returns nonzero when the two values match; Hmstime turns this into bool with != 0.
        /// </summary>
        [DllImport("lanlador.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 HmstimeC_equal(HandleRef self, HandleRef d);


        /// <summary>
        /// Stores p as given, with no copy and no check, so this wrapper now deletes it when
        /// finalized.
        /// </summary>
        protected HmstimeC(IntPtr p)
        {
            m_hndl = new HandleRef(this, p);
        }
        protected HmstimeC(byte h, byte m, byte s)
        {
            m_hndl = new HandleRef(this, HmstimeC_new(h, m, s));
        }
        /// <summary>
        /// Runs only when the garbage collector finalizes the wrapper, on the finalizer thread, so
        /// the point at which the native object is freed cannot be predicted.
        /// </summary>
        ~HmstimeC()
        {
            HmstimeC_delete(m_hndl);
        }
    }
}
