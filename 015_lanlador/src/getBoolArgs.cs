/*
 * Pairs an untyped cctxt pointer with ret, typed uint* rather than bool*.
 */
namespace lanlador { 
        public struct getBoolArgs
        {
                public unsafe void* cctxt;
                public unsafe uint* ret;

        }
}
