/*
 * Holds two untyped pointers; the Strpair value is reached through value.
 */
namespace lanlador { 
        public struct setStrpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
