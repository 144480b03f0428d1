/*
 * Signature for handlers given a Cnct-typed object and a signed 64-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbInt64_f<Cnct>(Cnct cnct, Int64 val);
}
