/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Hmstime type.
 */
namespace lanlador { 
        public struct getHmstimeArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
