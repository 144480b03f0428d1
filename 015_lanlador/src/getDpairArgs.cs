/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Dpair type.
 */
namespace lanlador { 
        public struct getDpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
