/*
 * Signature for handlers given a Cnct-typed object and an Lrect value.
 */
namespace lanlador { 

        public delegate void cbLrect_f<Cnct>(Cnct cnct, Lrect val);
}
