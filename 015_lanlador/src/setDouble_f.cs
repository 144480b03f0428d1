/*
 * Signature for a setter taking Acpt, Cltpctxt and a double, returning nothing.
 */
namespace lanlador { 

        public delegate void setDouble_f<Acpt>(Acpt acpt, Cltpctxt cctxt, double val);
}
