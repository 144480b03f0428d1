/*
 * Holds an untyped cctxt pointer and the sbyte value stored inline.
 */
namespace lanlador { 
        public struct setInt8Args
        {
                public unsafe void* cctxt;
                public sbyte value;

        }
}
