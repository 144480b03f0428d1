/*
 * Signature for handlers given a Cnct-typed object and a signed 32-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbInt32_f<Cnct>(Cnct cnct, Int32 val);
}
