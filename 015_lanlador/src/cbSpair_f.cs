/*
 * Signature for handlers given a Cnct-typed object and an Spair value.
 */
namespace lanlador { 

        public delegate void cbSpair_f<Cnct>(Cnct cnct, Spair val);
}
