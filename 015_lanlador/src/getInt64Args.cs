/*
 * Pairs an untyped cctxt pointer with ret, a typed long pointer.
 */
namespace lanlador { 
        public struct getInt64Args
        {
                public unsafe void* cctxt;
                public unsafe long* ret;

        }
}
