/*
 * Signature for handlers given a Cnct-typed object and a Ymddate value.
 */
namespace lanlador { 

        public delegate void cbYmddate_f<Cnct>(Cnct cnct, Ymddate val);
}
