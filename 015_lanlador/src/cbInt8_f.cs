/*
 * Signature for handlers given a Cnct-typed object and a signed 8-bit SByte.
 */
using System;

namespace lanlador { 

        public delegate void cbInt8_f<Cnct>(Cnct cnct, SByte val);
}
