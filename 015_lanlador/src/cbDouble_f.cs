/*
 * Signature for handlers given a Cnct-typed object and a double value.
 */
namespace lanlador { 

        public delegate void cbDouble_f<Cnct>(Cnct cnct, double val);
}
