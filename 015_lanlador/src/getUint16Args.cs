/*
 * Pairs an untyped cctxt pointer with ret, a typed ushort pointer.
 */
namespace lanlador { 
        public struct getUint16Args
        {
                public unsafe void* cctxt;
                public unsafe ushort* ret;

        }
}
