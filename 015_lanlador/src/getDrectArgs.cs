/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Drect type.
 */
namespace lanlador { 
        public struct getDrectArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
