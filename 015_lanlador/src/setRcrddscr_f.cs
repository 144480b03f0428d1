/*
 * Signature for a setter taking Acpt, Cltpctxt and a Rcrddscr, returning nothing.
 */
namespace lanlador { 

        public delegate void setRcrddscr_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Rcrddscr val);
}
