/*
 * Bundles an image's data stream with its width and height as freely settable properties.
 */
using System.IO;

namespace SyraTro.Data.Query
{
    public class ImageMetaData
    {
        public ImageMetaData()
        {
        }
        public Stream DataStream { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
