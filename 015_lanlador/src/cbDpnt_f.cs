/*
 * Signature for handlers given a Cnct-typed object and a Dpnt value.
 */
namespace lanlador { 

        public delegate void cbDpnt_f<Cnct>(Cnct cnct, Dpnt val);
}
