/*
 * Signature for handlers given a Cnct-typed object and a signed 16-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbInt16_f<Cnct>(Cnct cnct, Int16 val);
}
