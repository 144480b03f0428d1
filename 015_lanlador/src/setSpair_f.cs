/*
 * Signature for a setter taking Acpt, Cltpctxt and an Spair, returning nothing.
 */
namespace lanlador { 

        public delegate void setSpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Spair val);
}
