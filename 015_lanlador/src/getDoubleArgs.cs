/*
 * Pairs an untyped cctxt pointer with ret, a typed double pointer.
 */
namespace lanlador { 
        public struct getDoubleArgs
        {
                public unsafe void* cctxt;
                public unsafe double* ret;

        }
}
