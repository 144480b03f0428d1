/*
 * Signature for a setter taking Acpt, Cltpctxt and an Int32, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setInt32_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Int32 val);
}
