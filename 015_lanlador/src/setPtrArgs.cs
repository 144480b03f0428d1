/*
 * Holds an untyped cctxt pointer and a 64-bit ulong value stored inline.
 */
namespace lanlador { 
        public struct setPtrArgs
        {
                public unsafe void* cctxt;
                public ulong value;

        }
}
