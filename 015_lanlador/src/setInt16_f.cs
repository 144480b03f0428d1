/*
 * Signature for a setter taking Acpt, Cltpctxt and an Int16, returning nothing.
 */
using System;

namespace lanlador { 

        public delegate void setInt16_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Int16 val);
}
