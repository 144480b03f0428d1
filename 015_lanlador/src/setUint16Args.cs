/*
 * Holds an untyped cctxt pointer and the ushort value stored inline.
 */
namespace lanlador { 
        public struct setUint16Args
        {
                public unsafe void* cctxt;
                public ushort value;

        }
}
