/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Drect.
 */
namespace lanlador { 

        public delegate Drect getDrect_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
