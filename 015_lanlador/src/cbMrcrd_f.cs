/*
 * Signature for handlers given a Cnct-typed object and an Mrcrd value.
 */
namespace lanlador { 

        public delegate void cbMrcrd_f<Cnct>(Cnct cnct, Mrcrd val);
}
