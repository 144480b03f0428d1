/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Mdata type.
 */
namespace lanlador { 
        public struct getMdataArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
