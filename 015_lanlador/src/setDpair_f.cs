/*
 * Signature for a setter taking Acpt, Cltpctxt and a Dpair, returning nothing.
 */
namespace lanlador { 

        public delegate void setDpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Dpair val);
}
