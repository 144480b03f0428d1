/*
 * Signature for a setter taking Acpt, Cltpctxt and an Hmstime, returning nothing.
 */
namespace lanlador { 

        public delegate void setHmstime_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Hmstime val);
}
