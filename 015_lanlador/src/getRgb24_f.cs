/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Rgb24.
 */
namespace lanlador { 

        public delegate Rgb24 getRgb24_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
