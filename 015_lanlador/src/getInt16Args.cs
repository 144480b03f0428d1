/*
 * Pairs an untyped cctxt pointer with ret, a typed short pointer.
 */
namespace lanlador { 
        public struct getInt16Args
        {
                public unsafe void* cctxt;
                public unsafe short* ret;

        }
}
