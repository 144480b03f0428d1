/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Mrcrd type.
 */
namespace lanlador { 
        public struct getMrcrdArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
