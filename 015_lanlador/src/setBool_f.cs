/*
 * Signature for a setter taking Acpt, Cltpctxt and a bool, returning nothing.
 */
namespace lanlador { 

        public delegate void setBool_f<Acpt>(Acpt acpt, Cltpctxt cctxt, bool val);
}
