/*
 * Signature for handlers given a Cnct-typed object and an Rgb24 value.
 */
namespace lanlador { 

        public delegate void cbRgb24_f<Cnct>(Cnct cnct, Rgb24 val);
}
