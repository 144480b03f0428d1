/*
 * When marshaled to native code, becomes a cdecl function pointer taking one untyped pointer.
 */
using System.Runtime.InteropServices;

namespace lanlador { 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void callb_f(void* ctxt);
}
