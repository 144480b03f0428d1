/*
 * Wraps a native pointer, passed as a handle to MdataC_new and MdataC_redef, and reads its name
 * string through lanlador.dll; with no finalizer, it never releases that pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace lanlador {
    public class Dtype {
        internal HandleRef m_hndl;

        [DllImport("lanlador.dll", CallingConvention = CallingConvention.Cdecl)]
        private unsafe static extern void* DtypeC_name(HandleRef self);
        public unsafe System.String name() {
            return (string)new Str(DtypeC_name(m_hndl));
        }
        internal Dtype(IntPtr p) {
            m_hndl = new HandleRef(this, p);
        }
        private Dtype() {
        }
    }
}
