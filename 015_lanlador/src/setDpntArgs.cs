/*
 * Holds two untyped pointers; the Dpnt value is reached through value.
 */
namespace lanlador { 
        public struct setDpntArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
