/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Lpnt.
 */
namespace lanlador { 

        public delegate Lpnt getLpnt_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
