/*
 * Signature for handlers given a Cnct-typed object and an Hmstime value.
 */
namespace lanlador { 

        public delegate void cbHmstime_f<Cnct>(Cnct cnct, Hmstime val);
}
