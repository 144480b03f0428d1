/*
 * Holds an untyped cctxt pointer and the ulong value stored inline.
 */
namespace lanlador { 
        public struct setUint64Args
        {
                public unsafe void* cctxt;
                public ulong value;

        }
}
