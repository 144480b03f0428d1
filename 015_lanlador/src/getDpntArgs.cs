/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Dpnt type.
 */
namespace lanlador { 
        public struct getDpntArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
