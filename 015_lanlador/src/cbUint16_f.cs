/*
 * Signature for handlers given a Cnct-typed object and an unsigned 16-bit value.
 */
using System;

namespace lanlador { 

        public delegate void cbUint16_f<Cnct>(Cnct cnct, UInt16 val);
}
