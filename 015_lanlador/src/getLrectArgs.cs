/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Lrect type.
 */
namespace lanlador { 
        public struct getLrectArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
