/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Mrcrd.
 */
namespace lanlador { 

        public delegate Mrcrd getMrcrd_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
