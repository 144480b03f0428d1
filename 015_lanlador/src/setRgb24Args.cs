/*
 * Holds two untyped pointers; the Rgb24 value is reached through value.
 */
namespace lanlador { 
        public struct setRgb24Args
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
