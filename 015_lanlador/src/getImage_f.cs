/*
 * Signature for a getter taking Acpt and Cltpctxt, returning an Image.
 */
namespace lanlador { 

        public delegate Image getImage_f<Acpt>(Acpt acpt, Cltpctxt cctxt);
}
