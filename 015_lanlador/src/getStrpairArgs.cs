/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Strpair type.
 */
namespace lanlador { 
        public struct getStrpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
