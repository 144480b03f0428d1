/*
 * Holds an untyped cctxt pointer and the uint value stored inline.
 */
namespace lanlador { 
        public struct setUint32Args
        {
                public unsafe void* cctxt;
                public uint value;

        }
}
