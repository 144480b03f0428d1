/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Strpair.
 */
namespace lanlador { 

        public delegate Strpair getStrpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
