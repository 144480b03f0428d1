/*
 * Signature for a getter taking Acpt and Cltpctxt, returning Byte.
 */
using System;

namespace lanlador { 

        public delegate Byte getUint8_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
