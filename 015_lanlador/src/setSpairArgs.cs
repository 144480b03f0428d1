/*
 * Holds two untyped pointers; the Spair value is reached through value.
 */
namespace lanlador { 
        public struct setSpairArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
