/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Lpnt type.
 */
namespace lanlador { 
        public struct getLpntArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
