/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Dpnt.
 */
namespace lanlador { 

        public delegate Dpnt getDpnt_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
