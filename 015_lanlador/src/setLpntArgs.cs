/*
 * Holds two untyped pointers; the Lpnt value is reached through value.
 */
namespace lanlador { 
        public struct setLpntArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
