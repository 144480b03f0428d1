/*
 * Signature for handlers given a Cnct-typed object and an Mstrpair value.
 */
namespace lanlador { 

        public delegate void cbMstrpair_f<Cnct>(Cnct cnct, Mstrpair val);
}
