/*
 * When marshaled to native code, becomes a cdecl function pointer taking two untyped pointers.
 */
using System.Runtime.InteropServices;

namespace lanlador { 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate void servc_f(void* ctxt, void* args);
}
