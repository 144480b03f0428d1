/*
 * Holds an untyped cctxt pointer and the short value stored inline.
 */
namespace lanlador { 
        public struct setInt16Args
        {
                public unsafe void* cctxt;
                public short value;

        }
}
