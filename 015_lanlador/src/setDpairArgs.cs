/*
 * Holds two untyped pointers; the Dpair value is reached through value.
 */
namespace lanlador { 
        public struct setDpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
