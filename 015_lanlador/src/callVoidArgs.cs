/*
 * Wraps one untyped cctxt pointer; touching it needs an unsafe context.
 */
namespace lanlador { 
        public struct callVoidArgs
        {
                public unsafe void* cctxt;

        }
}
