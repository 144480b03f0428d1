/*
 * Setter signature whose value is a UInt64, 64 bits wide on any platform.
 */
using System;

namespace lanlador { 

        public delegate void setPtr_f<Acpt>(Acpt acpt, Cltpctxt cctxt, UInt64 val);
}
