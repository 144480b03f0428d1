/*
 * Signature for handlers given only a Cnct-typed object, with no value.
 */
namespace lanlador { 

        public delegate void cbVoid_f<Cnct>(Cnct cnct);
}
