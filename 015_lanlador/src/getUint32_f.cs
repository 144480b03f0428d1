/*
 * Signature for a getter taking Acpt and Cltpctxt, returning UInt32.
 */
using System;

namespace lanlador { 

        public delegate UInt32 getUint32_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
