/*
 * Signature for a setter taking Acpt, Cltpctxt and an Mrcrd, returning nothing.
 */
namespace lanlador { 

        public delegate void setMrcrd_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Mrcrd val);
}
