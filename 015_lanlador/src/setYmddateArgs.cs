/*
 * Holds two untyped pointers; the Ymddate value is reached through value.
 */
namespace lanlador { 
        public struct setYmddateArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
