/*
 * Holds two untyped pointers; the Drect value is reached through value.
 */
namespace lanlador { 
        public struct setDrectArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
