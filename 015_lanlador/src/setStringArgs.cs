/*
 * Holds two untyped pointers; the text is reached through value, not a string.
 */
namespace lanlador { 
        public struct setStringArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
