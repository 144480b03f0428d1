/*
 * Signature for a setter taking Acpt, Cltpctxt and an Mstrpair, returning nothing.
 */
namespace lanlador { 

        public delegate void setMstrpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Mstrpair val);
}
