/*
 * Signature for a setter taking Acpt, Cltpctxt and a UInt32, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setUint32_f<Acpt>(Acpt acpt, Cltpctxt cctxt, UInt32 val);
}
