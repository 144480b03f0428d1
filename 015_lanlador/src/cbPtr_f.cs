/*
 * Handler signature whose value is a UInt64, 64 bits wide whatever the process pointer size.
 */
using System;

namespace lanlador { 

        public delegate void cbPtr_f<Cnct>(Cnct cnct, UInt64 val);
}
