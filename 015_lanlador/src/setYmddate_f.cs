/*
 * Signature for a setter taking Acpt, Cltpctxt and a Ymddate, returning nothing.
 */
namespace lanlador { 

        public delegate void setYmddate_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Ymddate val);
}
