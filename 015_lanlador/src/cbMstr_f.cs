/*
 * Signature for handlers given a Cnct-typed object and an Mstr value.
 */
namespace lanlador { 

        public delegate void cbMstr_f<Cnct>(Cnct cnct, Mstr val);
}
