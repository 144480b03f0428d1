/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Spair type.
 */
namespace lanlador { 
        public struct getSpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
