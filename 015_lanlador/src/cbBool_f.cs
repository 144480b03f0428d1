/*
 * Signature for handlers given a Cnct-typed object and a bool value.
 */
namespace lanlador { 

        public delegate void cbBool_f<Cnct>(Cnct cnct, bool val);
}
