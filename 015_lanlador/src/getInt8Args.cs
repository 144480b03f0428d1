/*
 * Pairs an untyped cctxt pointer with ret, a typed sbyte pointer.
 */
namespace lanlador { 
        public struct getInt8Args
        {
                public unsafe void* cctxt;
                public unsafe sbyte* ret;

        }
}
