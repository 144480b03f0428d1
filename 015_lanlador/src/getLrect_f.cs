/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Lrect.
 */
namespace lanlador { 

        public delegate Lrect getLrect_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
