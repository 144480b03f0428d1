/*
 * Pairs an untyped cctxt pointer with ret, a typed ulong pointer.
 */
namespace lanlador { 
        public struct getUint64Args
        {
                public unsafe void* cctxt;
                public unsafe ulong* ret;

        }
}
