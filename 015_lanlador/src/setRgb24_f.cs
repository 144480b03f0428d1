/*
 * Signature for a setter taking Acpt, Cltpctxt and an Rgb24, returning nothing.
 */
namespace lanlador { 

        public delegate void setRgb24_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Rgb24 val);
}
