/*
 * Signature for a setter taking Acpt, Cltpctxt and a UInt64, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setUint64_f<Acpt>(Acpt acpt, Cltpctxt cctxt, UInt64 val);
}
