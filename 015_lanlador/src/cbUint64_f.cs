/*
 * Signature for handlers given a Cnct-typed object and an unsigned 64-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbUint64_f<Cnct>(Cnct cnct, UInt64 val);
}
