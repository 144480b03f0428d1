/*
 * Holds two untyped pointers; the Lpair value is reached through value.
 */
namespace lanlador { 
        public struct setLpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
