/*
 * Signature for a getter taking Acpt and Cltpctxt, returning UInt16.
 */
using System;

namespace lanlador { 

        public delegate UInt16 getUint16_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
