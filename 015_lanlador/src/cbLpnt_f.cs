/*
 * Signature for handlers given a Cnct-typed object and an Lpnt value.
 */
namespace lanlador { 

        public delegate void cbLpnt_f<Cnct>(Cnct cnct, Lpnt val);
}
