/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Rcrddscr type.
 */
namespace lanlador { 
        public struct getRcrddscrArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
