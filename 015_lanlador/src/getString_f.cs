/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a string.
 */
namespace lanlador { 

        public delegate string getString_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
