/*
 * Signature for a setter taking Acpt, Cltpctxt and a Drect, returning nothing.
 */
namespace lanlador { 

        public delegate void setDrect_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Drect val);
}
