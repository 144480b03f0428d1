/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Mstrpair.
 */
namespace lanlador { 

        public delegate Mstrpair getMstrpair_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
