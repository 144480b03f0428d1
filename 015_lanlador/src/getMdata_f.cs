/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Mdata.
 */
namespace lanlador { 

        public delegate Mdata getMdata_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
