/*
 * Signature for a setter taking Acpt, Cltpctxt and an Mstr, returning nothing.
 */
namespace lanlador { 

        public delegate void setMstr_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Mstr val);
}
