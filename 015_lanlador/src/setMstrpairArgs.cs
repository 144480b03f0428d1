/*
 * Holds two untyped pointers; the Mstrpair value is reached through value.
 */
namespace lanlador { 
        public struct setMstrpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
