/*
 * Signature for handlers given a Cnct-typed object and a Drect value.
 */
namespace lanlador { 

        public delegate void cbDrect_f<Cnct>(Cnct cnct, Drect val);
}
