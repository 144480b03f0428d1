/*
 * Signature for a setter taking Acpt, Cltpctxt and an Lpnt, returning nothing.
 */
namespace lanlador { 

        public delegate void setLpnt_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Lpnt val);
}
