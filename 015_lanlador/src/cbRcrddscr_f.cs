/*
 * Signature for handlers given a Cnct-typed object and a Rcrddscr value.
 */
namespace lanlador { 

        public delegate void cbRcrddscr_f<Cnct>(Cnct cnct, Rcrddscr val);
}
