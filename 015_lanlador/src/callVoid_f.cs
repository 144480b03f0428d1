/*
 * Signature for a void handler taking an Acpt object and a Cltpctxt.
 */
namespace lanlador { 

        public delegate void callVoid_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
