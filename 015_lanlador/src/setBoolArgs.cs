/*
 * Holds an untyped cctxt pointer and an inline uint value, not bool.
 */
namespace lanlador { 
        public struct setBoolArgs
        {
                public unsafe void* cctxt;
                public uint value;

        }
}
