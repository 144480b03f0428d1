/*
 * Signature for handlers given a Cnct-typed object and a Dpair value.
 */
namespace lanlador { 

        public delegate void cbDpair_f<Cnct>(Cnct cnct, Dpair val);
}
