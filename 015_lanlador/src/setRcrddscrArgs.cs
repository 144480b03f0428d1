/*
 * Holds two untyped pointers; the Rcrddscr value is reached through value.
 */
namespace lanlador { 
        public struct setRcrddscrArgs
        {
                public unsafe void* cctxt;
                public unsafe void* value;

        }
}
