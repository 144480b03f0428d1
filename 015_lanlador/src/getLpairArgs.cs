/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Lpair type.
 */
namespace lanlador { 
        public struct getLpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
