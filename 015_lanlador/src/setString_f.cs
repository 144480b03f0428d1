/*
 * Signature for a setter taking Acpt, Cltpctxt and a string, returning nothing.
 */
namespace lanlador { 

        public delegate void setString_f<Acpt>(Acpt acpt, Cltpctxt cctxt, string val);
}
