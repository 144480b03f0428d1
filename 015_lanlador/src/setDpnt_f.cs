/*
 * Signature for a setter taking Acpt, Cltpctxt and a Dpnt, returning nothing.
 */
namespace lanlador { 

        public delegate void setDpnt_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Dpnt val);
}
