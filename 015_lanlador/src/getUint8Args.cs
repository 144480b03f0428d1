/*
 * Pairs an untyped cctxt pointer with ret, a typed byte pointer.
 */
namespace lanlador { 
        public struct getUint8Args
        {
                public unsafe void* cctxt;
                public unsafe byte* ret;

        }
}
