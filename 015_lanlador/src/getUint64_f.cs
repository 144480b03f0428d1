/*
 * Signature for a getter taking Acpt and Cltpctxt, returning UInt64.
 */
using System;

namespace lanlador { 

        public delegate UInt64 getUint64_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
