/*
 * Signature for handlers given a Cnct-typed object and a Strpair value.
 */
namespace lanlador { 

        public delegate void cbStrpair_f<Cnct>(Cnct cnct, Strpair val);
}
