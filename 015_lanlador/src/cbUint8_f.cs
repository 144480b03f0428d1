/*
 * Signature for handlers given a Cnct-typed object and an unsigned 8-bit Byte.
 */
using System;

namespace lanlador { 

        public delegate void cbUint8_f<Cnct>(Cnct cnct, Byte val);
}
