/*
 * Signature for handlers given a Cnct-typed object and an Image value.
 */
namespace lanlador { 

        public delegate void cbImage_f<Cnct>(Cnct cnct, Image val);
}
