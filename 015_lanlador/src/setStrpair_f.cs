/*
 * Signature for a setter taking Acpt, Cltpctxt and a Strpair, returning nothing.
 */
namespace lanlador { 

        public delegate void setStrpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Strpair val);
}
