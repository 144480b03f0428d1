/*
 * Pairs an untyped cctxt pointer with ret, a typed uint pointer.
 */
namespace lanlador { 
        public struct getUint32Args
        {
                public unsafe void* cctxt;
                public unsafe uint* ret;

        }
}
