/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a double.
 */
namespace lanlador { 

        public delegate double getDouble_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
