/*
 * Signature for a getter taking Acpt and Cltpctxt, returning a bool.
 */
namespace lanlador { 

        public delegate bool getBool_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
