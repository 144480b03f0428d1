/*
 * Signature for a setter taking Acpt, Cltpctxt and an Image, returning nothing.
 */
namespace lanlador { 

        public delegate void setImage_f<Acpt>(Acpt acpt, Cltpctxt cctxt, Image val);
}
