/*
 * Getter signature returning a UInt64, 64 bits wide on any platform.
 */
using System;

namespace lanlador { 

        public delegate UInt64 getPtr_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
