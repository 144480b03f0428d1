/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Dpair.
 */
namespace lanlador { 

        public delegate Dpair getDpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
