/*
 * Signature for handlers given a Cnct-typed object and a managed string.
 */
namespace lanlador { 

        public delegate void cbString_f<Cnct>(Cnct cnct, string val);
}
