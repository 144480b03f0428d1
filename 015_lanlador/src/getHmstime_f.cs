/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Hmstime.
 */
namespace lanlador { 

        public delegate Hmstime getHmstime_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
