/*
 * Signature for a setter taking Acpt, Cltpctxt and a UInt16, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setUint16_f<Acpt>(Acpt acpt, Cltpctxt cctxt, UInt16 val);
}
