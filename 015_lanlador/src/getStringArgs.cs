/*
 * Pairs two untyped pointers, cctxt and ret; ret is not a string.
 */
namespace lanlador { 
        public struct getStringArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
