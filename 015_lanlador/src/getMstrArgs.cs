/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Mstr type.
 */
namespace lanlador { 
        public struct getMstrArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
