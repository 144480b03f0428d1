/*
 * Signature for a setter taking Acpt, Cltpctxt and an Mdata, returning nothing.
 */
namespace lanlador { 

        public delegate void setMdata_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Mdata val);
}
