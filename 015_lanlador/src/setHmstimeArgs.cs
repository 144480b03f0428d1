/*
 * Holds two untyped pointers; the Hmstime value is reached through value.
 */
namespace lanlador { 
        public struct setHmstimeArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
