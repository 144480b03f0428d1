/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Spair.
 */
namespace lanlador { 

        public delegate Spair getSpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
