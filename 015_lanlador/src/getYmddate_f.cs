/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Ymddate.
 */
namespace lanlador { 

        public delegate Ymddate getYmddate_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
