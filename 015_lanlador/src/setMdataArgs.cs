/*
 * Holds two untyped pointers; the Mdata value is reached through value.
 */
namespace lanlador { 
        public struct setMdataArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
