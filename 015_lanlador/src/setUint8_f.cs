/*
 * Signature for a setter taking Acpt, Cltpctxt and a Byte, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setUint8_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Byte val);
}
