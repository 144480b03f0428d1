/*
 * Signature for a setter taking Acpt, Cltpctxt and an SByte, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setInt8_f<Acpt>(Acpt acpt, Cltpctxt cctxt, SByte val);
}
