/*
 * Signature for a getter taking Acpt and Cltpctxt, returning Int16.
 */
using System;

namespace lanlador { 

        public delegate Int16 getInt16_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
