/*
 * Signature for a getter taking Acpt and Cltpctxt, returning Int32.
 */
using System;

namespace lanlador { 

        public delegate Int32 getInt32_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
