/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Image type.
 */
namespace lanlador { 
        public struct getImageArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
