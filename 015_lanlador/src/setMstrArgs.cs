/*
 * Holds two untyped pointers; the Mstr value is reached through value.
 */
namespace lanlador { 
        public struct setMstrArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
