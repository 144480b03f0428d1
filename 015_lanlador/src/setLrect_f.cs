/*
 * Signature for a setter taking Acpt, Cltpctxt and an Lrect, returning nothing.
 */
namespace lanlador { 

        public delegate void setLrect_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Lrect val);
}
