/*
 * Holds two untyped pointers; the Mrcrd value is reached through value.
 */
namespace lanlador { 
        public struct setMrcrdArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
