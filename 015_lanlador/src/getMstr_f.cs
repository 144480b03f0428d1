/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Mstr.
 */
namespace lanlador { 

        public delegate Mstr getMstr_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
