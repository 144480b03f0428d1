/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Ymddate type.
 */
namespace lanlador { 
        public struct getYmddateArgs
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
