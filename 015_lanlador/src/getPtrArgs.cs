/*
 * Pairs an untyped cctxt pointer with ret, a pointer to UInt64.
 */
using System;

namespace lanlador { 
        public struct getPtrArgs
        {
                public unsafe void* cctxt;
                public unsafe UInt64* ret;

        }
}
