/*
 * Holds an untyped cctxt pointer and the double value stored inline.
 */
namespace lanlador { 
        public struct setDoubleArgs
        {
                public unsafe void* cctxt;
                public double value;

        }
}
