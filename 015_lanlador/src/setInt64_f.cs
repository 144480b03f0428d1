/*
 * Signature for a setter taking Acpt, Cltpctxt and an Int64, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setInt64_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Int64 val);
}
