/*
 * Holds two untyped pointers; the Lrect value is reached through value.
 */
namespace lanlador { 
        public struct setLrectArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
