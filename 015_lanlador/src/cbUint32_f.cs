/*
 * Signature for handlers given a Cnct-typed object and an unsigned 32-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbUint32_f<Cnct>(Cnct cnct, UInt32 val);
}
