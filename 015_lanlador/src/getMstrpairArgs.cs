/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Mstrpair type.
 */
namespace lanlador { 
        public struct getMstrpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
