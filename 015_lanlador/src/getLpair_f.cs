/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Lpair.
 */
namespace lanlador { 

        public delegate Lpair getLpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
