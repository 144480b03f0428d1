/*
 * Signature for handlers given a Cnct-typed object and an Lpair value.
 */
namespace lanlador { 

        public delegate void cbLpair_f<Cnct>(Cnct cnct, Lpair val);
}
