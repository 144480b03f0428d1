/*
 * Signature for handlers given a Cnct-typed object and an Mdata value.
 */
namespace lanlador { 

        public delegate void cbMdata_f<Cnct>(Cnct cnct, Mdata val);
}
