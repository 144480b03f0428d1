/*
 * Pairs two untyped pointers, cctxt and ret; ret carries no Rgb24 type.
 */
namespace lanlador { 
        public struct getRgb24Args
        {
                public unsafe void* cctxt;
                public unsafe void* ret;

        }
}
