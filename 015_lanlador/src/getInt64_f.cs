/*
 * Signature for a getter taking Acpt and Cltpctxt, returning Int64.
 */
using System;

namespace lanlador { 

        public delegate Int64 getInt64_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
