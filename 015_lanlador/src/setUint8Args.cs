/*
 * Holds an untyped cctxt pointer and the byte value stored inline.
 */
namespace lanlador { 
        public struct setUint8Args
        {
                public unsafe void* cctxt;
                public byte value;

        }
}
