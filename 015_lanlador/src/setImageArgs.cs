/*
 * Holds two untyped pointers; the Image value is reached through value.
 */
namespace lanlador { 
        public struct setImageArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
