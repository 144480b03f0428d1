/*
 * Signature for a setter taking Acpt, Cltpctxt and an Lpair, returning nothing.
 */
namespace lanlador { 

        public delegate void setLpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Lpair val);
}
