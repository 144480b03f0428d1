/*
 * Signature for a getter taking Acpt and Cltpctxt, returning SByte.
 */
using System;

namespace lanlador { 

        public delegate SByte getInt8_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
