/*
 * Holds an untyped cctxt pointer and the long value stored inline.
 */
namespace lanlador { 
        public struct setInt64Args
        {
                public unsafe void* cctxt;
                public long value;

        }
}
