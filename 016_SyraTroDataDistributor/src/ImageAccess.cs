/*
 * Loads an image file from disk, shrinks it so its longer side is at most 4096 pixels, and returns
 * it re-encoded in its original format as an in-memory stream. A static lock serializes every load
 * across instances, and exceptions are logged rather than thrown.
 */
using SyraTro.Logging;
using System;
using System.Drawing;
using System.IO;

namespace SyraTro.Data.Distributor
{
    class ImageAccess : IImageAccess
    {
        private const int MAX_IMG_WIDTH = 4096;
        public ImageAccess()
        {
        }

        /// <summary>
        /// Static, so the lock is shared by every instance and only one image is decoded at a time.
        /// </summary>
        private static object _lockAccessToImageData = new object();
        public bool CheckConnection()
        {
            return true;
        }

        public MemoryStream GetImageFromFilename(string imageFile, string client)
        {
            MemoryStream imgStream = null;

            try
            {
                lock (_lockAccessToImageData)
                {
                    // A missing file returns null without logging.
                    if (File.Exists(imageFile))
                    {
                        double scale = 1.0;
                        using (FileStream fs = new FileStream(imageFile, FileMode.Open, FileAccess.Read))
                        {
                            using (Image img = Image.FromStream(fs))
                            {
                                if (Math.Max(img.Width, img.Height) > MAX_IMG_WIDTH)
                                {
                                    // For example, an 8192x4096 image gives scale 0.5 and becomes
                                    // 4096x2048, while smaller images keep scale 1.0.
                                    scale = MAX_IMG_WIDTH / (double)Math.Max(img.Width, img.Height);
                                }
                                using (Bitmap bmp = new Bitmap(img, ((int)(img.Width * scale)), ((int)(img.Height * scale))))
                                {
                                    imgStream = new MemoryStream();
                                    bmp.Save(imgStream, img.RawFormat);
                                    // Rewound so the caller reads from the start.
                                    imgStream.Position = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the load lands here, not only a missing file.
                DataDistributor.WriteMessage(Log.LogLevel.WARN, $"WCF Method ReadImage: Image requested by client {client} not found");
            }

            return imgStream;
        }
    }
}
