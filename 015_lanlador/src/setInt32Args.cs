/*
 * Holds an untyped cctxt pointer and the int value stored inline.
 */
namespace lanlador { 
        public struct setInt32Args
        {
                public unsafe void* cctxt;
                public int value;

        }
}
