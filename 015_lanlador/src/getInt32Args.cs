/*
 * Pairs an untyped cctxt pointer with ret, a typed int pointer.
 */
namespace lanlador { 
        public struct getInt32Args
        {
                public unsafe void* cctxt;
                public unsafe int* ret;

        }
}
