/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a Rcrddscr.
 */
namespace lanlador { 

        public delegate Rcrddscr getRcrddscr_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
