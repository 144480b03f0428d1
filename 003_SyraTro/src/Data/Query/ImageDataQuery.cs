/*
 * Loads images by file name and turns them into frozen WPF bitmaps, cropped and rotated in
 * right-angle steps, or into BMP-encoded byte arrays. When the image server is local and the path
 * exists, the file is read from disk; otherwise the data comes from the IImageAccess channel.
 * GetImageFromFile is the common source of raw data and returns an ImageMetaData holding a rewound
 * stream plus the pixel size. Reference images are cached per id in three dictionaries, which
 * ClearReelRefImages disposes and empties. Other images are decoded, used and have their streams
 * disposed at once. All methods share one lock object, and nested calls on the same thread
 * re-enter it without blocking.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyraTro.Data;
using SyraTro.Logging;
using SyraTro.Reel;

namespace SyraTro.Data.Query
{
    /// <summary>
    /// Fragt Meta data (Beschreibungen) über Bilder ab und holt Bilder.
    /// </summary>
    public class ImageDataQuery
    {
        protected System.ServiceModel.ChannelFactory<IImageAccess> _factoryImage;
        /// <summary>
        /// Remote image source: GetImageFromFile and SaveImageToFile call GetImageFromFilename on
        /// it with _imgClient whenever local disk access is off or the requested path does not
        /// exist.
        /// </summary>
        protected IImageAccess _channelImage;
        /// <summary>
        /// When true and File.Exists holds for the path, images are read straight from disk and
        /// large ones are downscaled. It starts false, so by default every request goes through
        /// _channelImage.
        /// </summary>
        protected bool isImageserverLocal = false;
        /// <summary>
        /// Passed as the second argument to every GetImageFromFilename call on the channel.
        /// </summary>
        protected string _imgClient;

        /// <summary>
        /// Raw reference data keyed by refImgId. Each entry owns its stream until
        /// ClearReelRefImages disposes it. Both the WPF path and the System.Drawing path read from
        /// this cache, so one file is loaded once per id however many views are built from it.
        /// </summary>
        private Dictionary<string, ImageMetaData> reelRefImageStreamDict;
        /// <summary>
        /// Full, uncropped, rotated WPF reference bitmaps keyed by refImgId + "_" + direction name,
        /// for example "R7_right". The same id can therefore have up to four entries, one per
        /// rotation, all decoded from the one cached stream.
        /// </summary>
        private Dictionary<string, System.Windows.Media.Imaging.BitmapImage> reelBitmapDispRefImageDict;
        /// <summary>
        /// System.Drawing reference bitmaps keyed by refImgId. Each is built over the stream cached
        /// under the same id in reelRefImageStreamDict.
        /// </summary>
        private Dictionary<string, System.Drawing.Bitmap> reelDBitmapRefImageDict;
        /// <summary>
        /// Guards the three dictionaries and the positions of shared streams. Nearly every method
        /// rewinds a cached stream before reading it, so two threads interleaving on one stream
        /// would otherwise decode from a wrong offset.
        /// </summary>
        private object lockAccessToImageData;

        /// <summary>
        /// Chosen rotation for display: no keeps the image, right maps to Rotate90, down to
        /// Rotate180 and left to Rotate270 in GetBitmapPart. RotateClip has no case for undef, so
        /// it returns Rect.Empty for undef, while GetBitmapPart leaves an undef image unrotated.
        /// </summary>
        public enum RotateClipDirection { left, right, down, no, undef };

        /// <summary>
        /// Nicht aufrufen, nur über NewReelHeadQuery per Fabrikmethode
        /// </summary>
        protected ImageDataQuery()
        {
            // All three caches and the lock object are created here, before any loader can run.
            this.reelRefImageStreamDict = new Dictionary<string, ImageMetaData>();
            this.reelBitmapDispRefImageDict = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
            this.reelDBitmapRefImageDict = new Dictionary<string, System.Drawing.Bitmap>();
            this.lockAccessToImageData = new object();
        }

        /// <summary>
        /// Referenzbilder leeren
        /// </summary>
        protected void ClearReelRefImages()
        {
            // Any exception thrown while disposing ends the clearing early and does not reach the
            // caller.
            try
            {
                // The lock keeps a loader from adding or rewinding an entry while it is being
                // disposed.
                lock (this.lockAccessToImageData)
                {
                    if (this.reelRefImageStreamDict != null)
                    {
                        // Alle eingelesenen Streams freigeben:
                        var keylist = this.reelRefImageStreamDict.Keys.ToList();
                        foreach (var key in keylist)
                        {
                            // Releases each cached reference stream. The key list is copied first
                            // so the dictionary is not enumerated while entries are touched.
                            this.reelRefImageStreamDict[key].DataStream.Dispose();
                        }
                        this.reelRefImageStreamDict.Clear();
                    }
                    if (this.reelBitmapDispRefImageDict != null)
                    {
                        // BitmapImage is not IDisposable, so dropping the references is all that
                        // is done here. These entries keep their StreamSource pointing at the
                        // streams disposed just above, so they must not outlive this clear.
                        this.reelBitmapDispRefImageDict.Clear();
                    }
                    if (this.reelDBitmapRefImageDict != null)
                    {
                        // Alle eingelesenen Hintergundbilder freigeben:
                        var keylist = this.reelDBitmapRefImageDict.Keys.ToList();
                        foreach (var key in keylist)
                        {
                            // A System.Drawing.Bitmap holds a GDI+ handle, so it is disposed
                            // before its entry is dropped.
                            this.reelDBitmapRefImageDict[key].Dispose();
                        }
                        this.reelDBitmapRefImageDict.Clear();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Komplettes Bild holen
        /// Nicht von aussen aufrufen, nur über NewReelHeadQuery per Fabrikmethode
        /// </summary>
        /// <param name="imgSrc">der Bezeichner des Bildes bzw. ein Dateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="turnSide">soll die Seite auch mit den Seiten der Defekte gedreht werden</param>
        /// <returns></returns>
        protected System.Windows.Media.Imaging.BitmapImage GetBitmap(string imgSrc, bool turnSide)
        {
            // The relative rectangle (0,0,1,1) selects the whole image and the turn flag is false,
            // so the result is either unrotated or turned 180°, depending only on turnSide.
            return GetBitmapPart(imgSrc, turnSide, 0.0, 0.0, 1.0, 1.0, false);
        }

        /// <summary>
        /// Bild-Ausschnitt anhand der entsprechenden Bilddefinition holen
        /// Nicht von aussen aufrufen, nur über NewReelHeadQuery per Fabrikmethode
        /// </summary>
        /// <param name="imgSrc">der Bezeichner des Bildes bzw. ein Dateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="turnSide">soll die Seite auch mit den Seiten der Defekte gedreht werden</param>
        /// <param name="imgPart">der Bildausschnitt wird mit diesen relativen Bildkoordinaten definiert.</param>
        /// <returns></returns>
        protected System.Windows.Media.Imaging.BitmapImage GetBitmapPart(string imgSrc, bool turnSide, PartImageInfo imgPart)
        {
            // These zero defaults are used only if GetImgCoordsRel leaves a value unset. A null
            // part never reaches the loader.
            double x = 0.0, y = 0.0, w = 0.0, h = 0.0;
            bool dirft;

            if (imgPart != null)
            {
                // Reading the part's coordinates and loading the image under one lock keeps the
                // part's values and the decoded result from the same moment.
                lock (this.lockAccessToImageData)
                {
                    imgPart.GetImgCoordsRel(out x, out y, out w, out h);
                    dirft = imgPart.DirectionTurned;
                    // The part's DirectionTurned becomes the quarter-turn flag, which, together
                    // with turnSide, selects one of the four rotations in the private overload.
                    return GetBitmapPart(imgSrc, turnSide, x, y, w, h, dirft);
                }
            }
            else
            {
                // A null part returns null without logging anything.
                return null;
            }
        }

        /// <summary>
        /// Bild-Ausschnitt anhand der vorgegebenen relativen Maße
        /// </summary>
        /// <param name="imgSrc">der Bezeichner des Bildes bzw. ein Dateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="turnSide">soll die Seite auch mit den Seiten der Defekte gedreht werden</param>
        /// <param name="relX">die linke obere x-Koordinate des Ziel-Bildausschnitts (relativ, d.h. die Werte sind > 0 und < 1</param>
        /// <param name="relY">die linke obere y-Koordinate des Ziel-Bildausschnitts</param>
        /// <param name="relWidth">die relative Breite des Ziel-Bildausschnitts</param>
        /// <param name="relHeight">die relative Höhe des Ziel-Bildausschnitts</param>
        /// <param name="turn">soll das Bild zum Treffer um 90° gedreht werden</param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapImage GetBitmapPart(string imgSrc, bool turnSide, double relX,
            double relY, double relWidth, double relHeight, bool turn)
        {
            // Stays null on every failure path, whether the parameter is invalid, the load fails
            // or an exception occurs. Each such path writes an Application error log entry.
            System.Windows.Media.Imaging.BitmapImage res = null;
            try
            {
                lock (this.lockAccessToImageData)
                {
                    // A null or empty name is rejected and logged as "invalid param" without
                    // touching the disk or the channel.
                    if (imgSrc != null && imgSrc != "")
                    {
                        // Loaded fresh each time and never put into the reference caches, so its
                        // stream belongs to this method alone.
                        ImageMetaData newBitmap = GetImageFromFile(imgSrc);
                        if (newBitmap != null && newBitmap.DataStream != null)
                        {
                            // auf dienstethorientierte Anzeige drehen (also auch nach den Seiten der Defekte richten)
                            RotateClipDirection dir;
                            // Rotation table: turnSide with turn gives right (90°), turnSide alone
                            // gives down (180°), turn alone gives left (270°), neither gives no.
                            // For example, turnSide = false and turn = true yields Rotate270.
                            if (turnSide)
                            {
                                if (turn)
                                {
                                    dir = RotateClipDirection.right;
                                }
                                else
                                {
                                    dir = RotateClipDirection.down;
                                }
                            }
                            else
                            {
                                if (turn)
                                {
                                    dir = RotateClipDirection.left;
                                }
                                else
                                {
                                    dir = RotateClipDirection.no;
                                }
                            }
                            // GetImageFromFile already rewinds the stream. This rewind guards the
                            // decode below against any earlier read that moved the position.
                            newBitmap.DataStream.Position = 0;
                            // The relative rectangle is checked and converted to pixels inside the
                            // overload. An out-of-range rectangle makes it log and return null.
                            res = GetBitmapPart(newBitmap, relX, relY, relWidth, relHeight, dir);
                            // This image is not cached, so its stream is released here; the
                            // returned bitmap was fully loaded at EndInit.
                            newBitmap.DataStream.Dispose();
                            // Dropping the reference lets the disposed metadata object be
                            // collected. The returned bitmap no longer needs the stream.
                            newBitmap = null;
                        }
                        else
                        {
                            // The message distinguishes the two failures: "Metadata" when
                            // GetImageFromFile returned null, "Bitmap" when the returned object
                            // has no stream.
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Error,
                                this, "ImageDataQuery.GetImageMetadata", "invalid "
                                + (newBitmap == null ? "Metadata" : "Bitmap"));
                        }
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(
                             SyraTro.Logging.Log.LogType.Application,
                             SyraTro.Logging.Log.LogLevel.Error,
                             this, "ImageDataQuery.GetImageMetadata", "invalid param");
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception, including one thrown by a dispose, is logged with its full text
                // and turned into a null result.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "ImageDataQuery.GetImageMetadata", Ex.ToString());
                res = null;
            }
            return res;
        }

        /// <summary>
        ///  Ausschnitt aus dem Referenz-Hintergrund-Bild holen
        /// </summary>
        /// <param name="refImgId">Bezeichner für die Referenz</param>
        /// <param name="file">Referenzdateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="refPart">Bildausschnitts-Definition</param>
        /// <param name="turnSide">soll die Seite auch mit den Seiten der Defekte gedreht werden</param>
        /// <returns></returns>
        protected System.Windows.Media.Imaging.BitmapSource GetReferenceBitmapPart(string refImgId, string file, PartImageInfo refPart, bool turnSide)
        {
            // wegen Rundungsfehlern Toleranz von 0.001 einbauen, ganze Bilder ab 0.999 einlesen:
            double relX = 0.0, relY = 0.0, relWidth = 0.0, relHeight = 0.0;

            // Holds the full rotated bitmap, either newly decoded or taken from
            // reelBitmapDispRefImageDict. A crop, if one is needed, is built on top of it.
            System.Windows.Media.Imaging.BitmapImage returnBitmap = null;
            // A debug-level trace that is written before any checks, so it also appears for
            // requests that later fail.
            SyraTro.Logging.Log.Save(
                Log.LogType.Application,
                Log.LogLevel.DebugDetail,
                this, "GetReferenceBitmapPart", "Load Image: " + refImgId + "...");
            try
            {
                lock (this.lockAccessToImageData)
                {
                    // Defaults to no rotation, which is also what a null refPart yields. The table
                    // matches the private overload, except that refPart.DirectionTurned plays the
                    // role of turn.
                    RotateClipDirection dir = RotateClipDirection.no;
                    if (refPart != null)
                    {

                        // auf dienstethorientierte Anzeige drehen (also auch nach den Seiten der Defekte richten)
                        if (turnSide)
                        {
                            if (refPart.DirectionTurned)
                            {
                                dir = RotateClipDirection.right;
                            }
                            else
                            {
                                dir = RotateClipDirection.down;
                            }
                        }
                        else
                        {
                            if (refPart.DirectionTurned)
                            {
                                dir = RotateClipDirection.left;
                            }
                        }
                    }
                    // All three inputs are required. If one is missing, the method skips all work
                    // and returns null at the end without an error log.
                    if (file != null && refPart != null && refImgId != null && refImgId != "")
                    {
                        // A cache hit needs both the display bitmap for id plus direction and the
                        // stream for the id. For example, a first request for id "A" with right
                        // loads the file, stores the stream under "A" and the bitmap under
                        // "A_right". A later request for "A" with down reuses the "A" stream but
                        // decodes a new full bitmap, stored as "A_down".
                        ImageMetaData currentReelRefImageData = null;
                        // Optimieren: Abgeschnittene Bilder merken, wenn sie aus exakt der gleichen Position wieder gebraucht werden, das Original holen:
                        if (this.reelBitmapDispRefImageDict == null
                            || !this.reelBitmapDispRefImageDict.ContainsKey(refImgId + "_" + dir.ToString())
                            || this.reelRefImageStreamDict == null || !this.reelRefImageStreamDict.ContainsKey(refImgId))
                        {
                            // Wenn Original über ImageId noch nicht bekannt, dann neu einlesen
                            if (this.reelRefImageStreamDict != null)
                            {
                                // The stream may already be cached by an earlier request in
                                // another direction, or by GetReferenceDBitmap, so the file is not
                                // read again.
                                if (this.reelRefImageStreamDict.ContainsKey(refImgId))
                                {
                                    currentReelRefImageData = this.reelRefImageStreamDict[refImgId];
                                }
                            }
                            // Komplettes Bild holen und notfalls den zugehörigen Stream in der Dictionary zwischenspeichern:
                            if (currentReelRefImageData == null)
                            {
                                // Only a successful load is cached. A null result from
                                // GetImageFromFile leaves the stream dictionary unchanged.
                                currentReelRefImageData = GetImageFromFile(file);
                                if (this.reelRefImageStreamDict != null && currentReelRefImageData != null)
                                {
                                    // Dictionary.Add throws on a duplicate key. This line is
                                    // reached only after ContainsKey(refImgId) was false above, so
                                    // the key is new here.
                                    this.reelRefImageStreamDict.Add(refImgId, currentReelRefImageData);
                                }
                            }
                            if (currentReelRefImageData != null && currentReelRefImageData.DataStream != null)
                            {
                                // The cached stream was read by earlier decodes, so it is rewound
                                // before the full image is decoded again.
                                currentReelRefImageData.DataStream.Position = 0;
                                // The whole image is decoded with only the rotation applied.
                                // Cropping happens afterward on the cached result, so one cached
                                // bitmap serves every clip for this id and direction.
                                returnBitmap = GetBitmapPart(currentReelRefImageData, 0.0, 0.0, 1.0, 1.0, dir);
                                if (this.reelBitmapDispRefImageDict != null && returnBitmap != null)
                                {
                                    // The key combines id and direction, so every rotation of the
                                    // same reference gets its own cache slot.
                                    this.reelBitmapDispRefImageDict.Add(refImgId + "_" + dir.ToString(), returnBitmap);
                                }
                            }
                            else
                            {
                                // Logged when neither the cache nor the loader produced a usable
                                // stream.
                                SyraTro.Logging.Log.Save(
                                    SyraTro.Logging.Log.LogType.Application,
                                    SyraTro.Logging.Log.LogLevel.Error,
                                    this, "GetReferenceBitmapPart", "Metadata was empty");
                            }
                        }
                        else
                        {
                            // Cache hit: the display bitmap shares the cached stream, so
                            // ClearReelRefImages clears these entries together with the streams.
                            returnBitmap = this.reelBitmapDispRefImageDict[refImgId + "_" + dir.ToString()];
                        }

                        // Ausschnitt holen:
                        refPart.GetImgCoordsRel(out relX, out relY, out relWidth, out relHeight);
                        // The 0.001 tolerance treats near-full parts as the whole image. For
                        // example, relWidth = 0.9995 with relHeight = 1.0 skips cropping and
                        // returns the cached bitmap unchanged.
                        if (relWidth < 0.999 || relHeight < 0.999)
                        {
                            // Width and Height are those of the unrotated source, because the
                            // part's relative coordinates refer to the original orientation.
                            currentReelRefImageData = this.reelRefImageStreamDict[refImgId];
                            // Converts the relative part to source pixels. For example, a 1000×600
                            // image with part (0.1, 0.2, 0.4, 0.5) gives clipOrig = (100, 120,
                            // 400, 300).
                            Rect clipOrig = new Rect(
                                relX * currentReelRefImageData.Width,
                                relY * currentReelRefImageData.Height,
                                relWidth * currentReelRefImageData.Width,
                                relHeight * currentReelRefImageData.Height);
                            // Maps the clip into the rotated bitmap's coordinates. For the example
                            // above with right: x = 600 − 120 − 300 = 180 and y = 100, and width
                            // and height swap to 300×400.
                            Int32Rect clipDisp = IntRotateClip(
                                clipOrig, dir,
                                currentReelRefImageData.Width, currentReelRefImageData.Height);
                            // Empty signals that RotateClip rejected the clip: size not positive,
                            // size larger than the image, negative origin, or the undef direction.
                            if (clipDisp != Int32Rect.Empty)
                            {
                                // The crop is a view over the cached full bitmap. The crop is
                                // returned, and the cached bitmap is left unchanged for later
                                // requests.
                                CroppedBitmap newImg = new CroppedBitmap();
                                newImg.BeginInit();
                                newImg.Source = returnBitmap as System.Windows.Media.Imaging.BitmapSource;
                                // Rewinds the cached source stream before the crop is built.
                                returnBitmap.StreamSource.Position = 0;
                                // clipDisp is already in rotated pixel coordinates, which match
                                // the pixel layout of the rotated source.
                                newImg.SourceRect = clipDisp;
                                newImg.EndInit();
                                // Returns from inside the lock. The lock statement releases the
                                // monitor when control leaves the block.
                                return newImg as System.Windows.Media.Imaging.BitmapSource;
                            }
                            else
                            {
                                // The logged rectangle is the unrotated clipOrig, not the rejected
                                // rotated one. Control then falls through to the null return.
                                SyraTro.Logging.Log.Save(
                                    SyraTro.Logging.Log.LogType.Application,
                                    SyraTro.Logging.Log.LogLevel.Error,
                                    this, "GetReferenceBitmapPart", "RotateClip options invalid: ( x,y ) = ( "
                                    + clipOrig.X + ", " + clipOrig.Y + " )  ( w,h ) = ( " + clipOrig.Width + ", " + clipOrig.Height + " )");
                            }
                        }
                        else
                        {
                            // The cached instance itself is returned. Every caller asking for this
                            // id and direction gets the same frozen object.
                            return returnBitmap as System.Windows.Media.Imaging.BitmapSource;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including KeyNotFoundException from a dictionary lookup, ends
                // here as a log entry and a null return.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetReferenceBitmapPart", ex.ToString());
            }
            return null;
        }

        /// <summary>
        ///  Ausschnitt aus dem Referenz-Hintergrund-Bild holen, skaliert auf Ziel-Bildgröße
        /// </summary>
        /// <param name="refImgId">Bezeichner für die Referenz</param>
        /// <param name="file">Referenzdateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="refPart">Bildausschnitts-Definition</param>
        /// <param name="turnSide">soll die Seite auch mit den Seiten der Defekte gedreht werden</param>
        /// <param name="destWidth">Breite des Ziel-Bildes</param>
        /// <param name="destHeight">Höhe des Ziel-Bildes</param>
        /// <returns></returns>
        protected System.Windows.Media.Imaging.BitmapSource GetScaledReferenceBitmapPart(string refImgId, string file, PartImageInfo refPart,
            bool turnSide, int destWidth, int destHeight)
        {
            // wegen Rundungsfehlern Toleranz von 0.001 einbauen, ganze Bilder ab 0.999 einlesen:
            double relX = 0.0, relY = 0.0, relWidth = 0.0, relHeight = 0.0;

            // Follows the same lookup, rotation and crop steps as GetReferenceBitmapPart, then
            // wraps the result in a uniform ScaleTransform sized from destWidth and destHeight.
            // The log tags keep the name GetReferenceBitmapPart.
            System.Windows.Media.Imaging.BitmapImage returnBitmap = null;
            SyraTro.Logging.Log.Save(
                Log.LogType.Application,
                Log.LogLevel.DebugDetail,
                this, "GetReferenceBitmapPart", "Load Image: " + refImgId + "...");
            try
            {
                lock (this.lockAccessToImageData)
                {
                    // Same direction table as GetReferenceBitmapPart: a null refPart or an
                    // unturned part without turnSide gives no rotation.
                    RotateClipDirection dir = RotateClipDirection.no;
                    if (refPart != null)
                    {
                        // auf dienstethorientierte Anzeige drehen (also auch nach den Seiten der Defekte richten)
                        if (turnSide)
                        {
                            if (refPart.DirectionTurned)
                            {
                                dir = RotateClipDirection.right;
                            }
                            else
                            {
                                dir = RotateClipDirection.down;
                            }
                        }
                        else
                        {
                            if (refPart.DirectionTurned)
                            {
                                dir = RotateClipDirection.left;
                            }
                        }
                    }
                    // Missing inputs skip all work and fall through to the null return without an
                    // error log.
                    if (file != null && refPart != null && refImgId != null && refImgId != "")
                    {
                        ImageMetaData currentReelRefImageData = null;
                        // Optimieren: Abgeschnittene Bilder merken, wenn sie aus exakt der gleichen Position wieder gebraucht werden, das Original holen:
                        if (this.reelBitmapDispRefImageDict == null
                            || !this.reelBitmapDispRefImageDict.ContainsKey(refImgId + "_" + dir.ToString())
                            || this.reelRefImageStreamDict == null || !this.reelRefImageStreamDict.ContainsKey(refImgId))
                        {
                            // Wenn Original über ImageId noch nicht bekannt, dann neu einlesen
                            if (this.reelRefImageStreamDict != null)
                            {
                                if (this.reelRefImageStreamDict.ContainsKey(refImgId))
                                {
                                    currentReelRefImageData = this.reelRefImageStreamDict[refImgId];
                                }
                            }
                            // Komplettes Bild holen und notfalls den zugehörigen Stream in der Dictionary zwischenspeichern:
                            if (currentReelRefImageData == null)
                            {
                                currentReelRefImageData = GetImageFromFile(file);
                                if (this.reelRefImageStreamDict != null && currentReelRefImageData != null)
                                {
                                    // Stored only when the id is new to the stream dictionary,
                                    // which the ContainsKey check above ensures.
                                    this.reelRefImageStreamDict.Add(refImgId, currentReelRefImageData);
                                }
                            }
                            if (currentReelRefImageData != null && currentReelRefImageData.DataStream != null)
                            {
                                currentReelRefImageData.DataStream.Position = 0;
                                returnBitmap = GetBitmapPart(currentReelRefImageData, 0.0, 0.0, 1.0, 1.0, dir);
                                if (this.reelBitmapDispRefImageDict != null && returnBitmap != null)
                                {
                                    this.reelBitmapDispRefImageDict.Add(refImgId + "_" + dir.ToString(), returnBitmap);
                                }
                            }
                            else
                            {
                                SyraTro.Logging.Log.Save(
                                    SyraTro.Logging.Log.LogType.Application,
                                    SyraTro.Logging.Log.LogLevel.Error,
                                    this, "GetReferenceBitmapPart", "Metadata was empty");
                            }
                        }
                        else
                        {
                            // On a cache hit the full rotated bitmap is reused, and only the crop
                            // and scale below are built anew.
                            returnBitmap = this.reelBitmapDispRefImageDict[refImgId + "_" + dir.ToString()];
                        }

                        // Ausschnitt holen:
                        refPart.GetImgCoordsRel(out relX, out relY, out relWidth, out relHeight);
                        if (relWidth < 0.999 || relHeight < 0.999)
                        {
                            // Source dimensions are again those of the unrotated original, because
                            // the part coordinates refer to that orientation.
                            currentReelRefImageData = this.reelRefImageStreamDict[refImgId];
                            Rect clipOrig = new Rect(
                                relX * currentReelRefImageData.Width,
                                relY * currentReelRefImageData.Height,
                                relWidth * currentReelRefImageData.Width,
                                relHeight * currentReelRefImageData.Height);
                            Int32Rect clipDisp = IntRotateClip(
                                clipOrig, dir,
                                currentReelRefImageData.Width, currentReelRefImageData.Height);
                            if (clipDisp != Int32Rect.Empty)
                            {
                                CroppedBitmap newImg = new CroppedBitmap();
                                newImg.BeginInit();
                                newImg.Source = returnBitmap as System.Windows.Media.Imaging.BitmapSource;
                                // Rewinds the cached source stream before the crop is built, as in
                                // GetReferenceBitmapPart.
                                returnBitmap.StreamSource.Position = 0;
                                newImg.SourceRect = clipDisp;
                                newImg.EndInit();

                                // jetzt das zugeschnittene Bild auf Zielgröße skalieren, falls nötig:
                                double scale = 1.0;
                                // The larger ratio is used, so the result covers the target in
                                // both directions while keeping the aspect ratio. For example, a
                                // 300×400 crop with dest 150×100 gives ratios 0.5 and 0.25, so
                                // scale is 0.5 and the result is 150×200. A zero or negative dest
                                // size keeps scale at 1.
                                if (destWidth > 0 && destHeight > 0)
                                {
                                    scale = Math.Max((double)destWidth / newImg.PixelWidth,
                                                     (double)destHeight / newImg.PixelHeight);
                                }
                                // TransformedBitmap applies the scale lazily as a view over the
                                // crop, which in turn views the cached bitmap.
                                TransformedBitmap resultImg = new TransformedBitmap();
                                resultImg.BeginInit();
                                resultImg.Source = newImg;
                                ScaleTransform scaleTransform = new ScaleTransform(scale, scale);
                                resultImg.Transform = scaleTransform;
                                resultImg.EndInit();
                                // Only the local reference is dropped. resultImg still holds the
                                // crop as its Source.
                                newImg = null;

                                return resultImg as System.Windows.Media.Imaging.BitmapSource;
                            }
                            else
                            {
                                // On a rejected clip nothing is scaled. The method logs the
                                // unrotated rectangle and returns null at the end.
                                SyraTro.Logging.Log.Save(
                                    SyraTro.Logging.Log.LogType.Application,
                                    SyraTro.Logging.Log.LogLevel.Error,
                                    this, "GetReferenceBitmapPart", "RotateClip options invalid: ( x,y ) = ( "
                                    + clipOrig.X + ", " + clipOrig.Y + " )  ( w,h ) = ( " + clipOrig.Width + ", " + clipOrig.Height + " )");
                            }
                        }
                        else
                        {
                            // Bild skalieren, falls nötig:
                            double scale = 1.0;
                            // Same cover-scaling for the whole image. For example, 1000×600 into
                            // 500×500 gives max(0.5, 0.833), so about 833×500 results.
                            if (destWidth > 0 && destHeight > 0)
                            {
                                scale = Math.Max((double)destWidth / returnBitmap.PixelWidth,
                                                 (double)destHeight / returnBitmap.PixelHeight);
                            }
                            // Wraps the cached full bitmap, which stays unscaled for other
                            // callers.
                            TransformedBitmap resultImg = new TransformedBitmap();
                            resultImg.BeginInit();
                            resultImg.Source = returnBitmap;
                            ScaleTransform scaleTransform = new ScaleTransform(scale, scale);
                            resultImg.Transform = scaleTransform;
                            resultImg.EndInit();
                            return resultImg as System.Windows.Media.Imaging.BitmapSource;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetReferenceBitmapPart", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Bild-Ausschnitt von einem Bild holen und daraus ein BitmapImage machen
        /// Nicht von aussen aufrufen, nur über NewReelHeadQuery per Fabrikmethode
        /// </summary>
        /// <param name="currentData">die Bilddaten samt Stream und Bildgröße</param>
        /// <param name="relStartX">die linke obere x-Koordinate des Ziel-Bildausschnitts (relativ, d.h. die Werte sind > 0 und < 1</param>
        /// <param name="relStartY">die linke obere y-Koordinate des Ziel-Bildausschnitts</param>
        /// <param name="relWidth">die relative Breite des Ziel-Bildausschnitts</param>
        /// <param name="relHeight">die relative Höhe des Ziel-Bildausschnitts</param>
        /// <param name="dir">ob das Bild auch nach dem Bildausschnitt gedreht werden soll: nach links oder nach rechts oder gar nicht.
        /// es wird nur rechtwinklig gedreht !</param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapImage GetBitmapPart(ImageMetaData currentData,
            double relStartX, double relStartY, double relWidth, double relHeight, RotateClipDirection dir)
        {
            // Stays null when the relative rectangle is rejected or decoding throws.
            System.Windows.Media.Imaging.BitmapImage returnBitmap = null;

            // The rectangle must have positive size, a non-negative origin and lie within the unit
            // square. For example, (0.5, 0, 0.6, 1) is rejected because 0.5 + 0.6 > 1.
            if (relWidth > 0.0 && relHeight > 0.0
               && relStartX >= 0.0 && relStartY >= 0.0
               && relStartX + relWidth <= 1.0 && relStartY + relHeight <= 1.0)
            {
                try
                {
                    // Re-entered when called from a method that already holds the lock, since a
                    // Monitor lock is re-entrant for the same thread.
                    lock (this.lockAccessToImageData)
                    {
                        // The expected output size, used only for the plausibility check after
                        // decoding.
                        double width = currentData.Width;
                        double height = currentData.Height;
                        returnBitmap = new System.Windows.Media.Imaging.BitmapImage();
                        // OnLoad-Loading aktivieren, damit der Stream danach weggeräumt werden darf
                        returnBitmap.BeginInit();
                        // The bitmap is decoded completely at EndInit, so callers may dispose the
                        // stream afterwards, as GetBitmapPart(string,...) does.
                        returnBitmap.CreateOptions = BitmapCreateOptions.None;
                        // OnLoad decodes all pixels during EndInit instead of on first use.
                        returnBitmap.CacheOption = BitmapCacheOption.OnLoad;
                        // A full-size request sets no SourceRect, so the whole image is decoded.
                        if (relWidth < 1.0 || relHeight < 1.0)
                        {
                            // Relative values are truncated to whole pixels. For example, 0.25 ×
                            // 1001 = 250.25 becomes 250.
                            returnBitmap.SourceRect = new Int32Rect((int)(relStartX * currentData.Width),
                                (int)(relStartY * currentData.Height),
                                (int)(relWidth * currentData.Width),
                                (int)(relHeight * currentData.Height));
                            // The expected size shrinks by the same factors, still before any
                            // rotation swap.
                            width *= relWidth;
                            height *= relHeight;
                        }
                        // down, left and right map to 180°, 270° and 90°. no and undef set no
                        // Rotation.
                        switch (dir)
                        {
                            case RotateClipDirection.down:
                                returnBitmap.Rotation = Rotation.Rotate180;
                                break;
                            case RotateClipDirection.left:
                                returnBitmap.Rotation = Rotation.Rotate270;
                                break;
                            case RotateClipDirection.right:
                                returnBitmap.Rotation = Rotation.Rotate90;
                                break;
                        }
                        // A quarter turn swaps the expected width and height. For example, a
                        // 400×300 crop is expected as 300×400 after left or right.
                        if (dir == RotateClipDirection.right || dir == RotateClipDirection.left)
                        {
                            double tmp = height;
                            height = width;
                            width = tmp;
                        }

                        // Earlier decodes leave the shared stream at its end, so it is rewound
                        // right before it becomes the StreamSource.
                        currentData.DataStream.Position = 0;
                        returnBitmap.StreamSource = currentData.DataStream;
                        returnBitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        // EndInit decodes the stream with the crop and rotation applied, and
                        // Freeze then makes the bitmap immutable, which lets WPF use it from other
                        // threads.
                        returnBitmap.EndInit();
                        returnBitmap.Freeze();

                        // Allows a 2-pixel difference for truncation. A larger gap produces only a
                        // warning, and the bitmap is still returned.
                        if (Math.Abs(returnBitmap.PixelWidth - width) > 2.0 ||
                            Math.Abs(returnBitmap.PixelHeight - height) > 2.0)
                        {
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Warning,
                                this,
                                "GetBitMapFromData",
                                "transforming image: retrieved ("
                                + currentData.DataStream.Length + "|"
                                + currentData.DataStream.Position + ") p0=(" + returnBitmap.Width
                                + "|" + returnBitmap.DecodePixelWidth + "|"
                                + returnBitmap.DpiX + "|" + returnBitmap.PixelWidth
                                + "|" + returnBitmap.StreamSource.Length + "|"
                                + returnBitmap.StreamSource.Position + ") need scale to size ("
                                + width + "*" + height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A decode failure is logged and yields null instead of a partly initialised
                    // bitmap.
                    SyraTro.Logging.Log.Save(
                        SyraTro.Logging.Log.LogType.Application,
                        SyraTro.Logging.Log.LogLevel.Error,
                        this,
                        "GetBitMapFromData", ex.ToString());
                    returnBitmap = null;
                }
            }
            else
            {
                // The rejected relative values are logged, and no decoding is attempted.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetBitMapFromData", "invalid rel. coords: ( x1, y1 ) = ("
                    + relStartX + ", " + relStartY + ") ( w, h ) = ("
                    + relWidth + ", " + relHeight + ")");
            }
            return returnBitmap;
        }

        /// <summary>
        /// Referenz-Bild per Referenz-Bild-Id holen
        /// </summary>
        /// <param name="refImgId">Bezeichner für die Referenz</param>
        /// <param name="file">Referenzdateiname</param>
        /// <returns></returns>
        private System.Drawing.Bitmap GetReferenceDBitmap(string refImgId, string file)
        {
            // Returned bitmaps may be the cached instance shared by every caller for this id, so
            // they stay owned by reelDBitmapRefImageDict.
            System.Drawing.Bitmap returnBitmap = null;
            // A null file or an empty or null id returns null without logging.
            if (file != null && refImgId != null && refImgId != "")
            {
                lock (this.lockAccessToImageData)
                {
                    // A cache hit returns the existing GDI+ bitmap without touching its stream.
                    if (this.reelDBitmapRefImageDict != null && this.reelDBitmapRefImageDict.ContainsKey(refImgId))
                    {
                        returnBitmap = this.reelDBitmapRefImageDict[refImgId];
                    }
                    else
                    {
                        ImageMetaData currentReelRefImageData = null;
                        // Reuses a stream already loaded by the WPF reference methods, so one file
                        // read serves both paths.
                        if (this.reelRefImageStreamDict != null && this.reelRefImageStreamDict.ContainsKey(refImgId))
                        {
                            currentReelRefImageData = this.reelRefImageStreamDict[refImgId];
                        }
                        // Komplettes Bild holen und notfalls den zugehörigen Stream in der Dictionary zwischenspeichern:
                        if (currentReelRefImageData == null)
                        {
                            // Loaded and cached the same way as in GetReferenceBitmapPart, keyed
                            // only by id.
                            currentReelRefImageData = GetImageFromFile(file);
                            if (this.reelRefImageStreamDict != null && currentReelRefImageData != null)
                            {
                                this.reelRefImageStreamDict.Add(refImgId, currentReelRefImageData);
                            }
                        }
                        if (currentReelRefImageData != null)
                        {
                            if (currentReelRefImageData.DataStream != null)
                            {
                                // A zero-length stream leaves the result null.
                                if (currentReelRefImageData.DataStream.Length > 0)
                                {
                                    currentReelRefImageData.DataStream.Position = 0;
                                    // A System.Drawing.Bitmap built from a stream needs that
                                    // stream open for its whole lifetime, which the stream cache
                                    // provides until ClearReelRefImages.
                                    returnBitmap = new System.Drawing.Bitmap(currentReelRefImageData.DataStream);
                                    // Only bitmaps with both sides positive are cached. Any other
                                    // bitmap is still returned, but uncached.
                                    if (returnBitmap.Width > 0)
                                    {
                                        if (returnBitmap.Height > 0 && this.reelDBitmapRefImageDict != null)
                                        {
                                            this.reelDBitmapRefImageDict.Add(refImgId, returnBitmap);
                                        }
                                    }
                                }
                            }
                        }
                    } // Image in der Dict.
                } // lock
            }
            return returnBitmap;
        }

        /// <summary>
        /// Referenz-Bild per Referenz-Bild-Id holen und als byte-Stream zurückgeben
        /// </summary>
        /// <param name="refImgId">Bezeichner für die Referenz</param>
        /// <param name="file">Referenzdateiname</param>
        /// <returns></returns>
        protected byte[] GetReferencePixelArray(string refImgId, string file)
        {
            // The lock spans both the cache lookup and the BMP encoding, so the bitmap cannot be
            // disposed by ClearReelRefImages in between.
            lock (this.lockAccessToImageData)
            {
                SyraTro.Logging.Log.Save(
                    Log.LogType.Application,
                    Log.LogLevel.DebugDetail,
                    this, "GetReferencePixelArray", "Load Image: " + refImgId + "...");

                // Komplettes Bild holen:
                System.Drawing.Bitmap currentReelRefImage = GetReferenceDBitmap(refImgId, file);
                // The size outputs of GetPixelArray are not needed here and are discarded.
                int w, h;
                // Encodes the whole reference image as a BMP byte array. A null bitmap makes
                // GetPixelArray log "invalid image" and return null.
                return this.GetPixelArray(currentReelRefImage, out w, out h);

            } // lock
        }

        /// <summary>
        ///  Ausschnitt aus dem Referenz-Hintergrund-Bild holen, skaliert auf Ziel-Pixelgröße
        /// </summary>
        /// <param name="refImgId">Bezeichner für die Referenz</param>
        /// <param name="file">Referenzdateiname (hier allerdings auch der gesamte Pfad + Dateiname)</param>
        /// <param name="refPart">Bildausschnitts-Definition</param>
        /// <param name="targetWidthPx">Breite des Ziel-Bildes</param>
        /// <param name="targetHeightPx">Höhe des Ziel-Bildes</param>
        /// <returns></returns>
        protected byte[] GetScaledReferencePixelArray(string refImgId, string file, PartImageInfo refPart,
            int targetWidthPx, int targetHeightPx)
        {
            // Stays null when refPart is null.
            byte[] returnBitmap = null;
            lock (this.lockAccessToImageData)
            {
                SyraTro.Logging.Log.Save(
                    Log.LogType.Application,
                    Log.LogLevel.DebugDetail,
                    this, "GetReferencePixelArray", "Load Image: " + refImgId + "...");
                // These defaults are passed on only if GetImgCoordsRel leaves values unset. A null
                // refPart skips all work.
                double relStartX = 0.0, relStartY = 0.0, relWidth = 0.0, relHeight = 0.0;
                if (refPart != null)
                {
                    // Bildausschnitt-Koordinaten holen:
                    refPart.GetImgCoordsRel(out relStartX, out relStartY, out relWidth, out relHeight);
                    // Komplettes Bild holen:
                    System.Drawing.Bitmap currentReelRefImage = GetReferenceDBitmap(refImgId, file);
                    // Crops the part in source pixels and stretches it to exactly targetWidthPx ×
                    // targetHeightPx. Unlike the WPF methods, no rotation is applied here.
                    returnBitmap = GetScaledPixelArray(currentReelRefImage, relStartX, relStartY,
                        relWidth, relHeight, targetWidthPx, targetHeightPx);
                }
            }
            return returnBitmap;
        }

        /// <summary>
        /// Defektbild aus empfangenem Filename ermitteln
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="maxImageWidth"></param>
        /// <returns></returns>
        protected byte[] GetDefectPixelArray(string imgSrc, out int width, out int height, int maxImageWidth = 4096)
        {
            // Stays null on any failure, and each failure path is logged.
            byte[] returnBitmap = null;
            // The outputs are 0 on every failure path and are set to the real size only after a
            // successful encoding.
            width = height = 0;
            lock (this.lockAccessToImageData)
            {
                if (imgSrc != null && imgSrc != "")
                {
                    // maxImageWidth limits the longer side only when the file is read from local
                    // disk. Images from the channel keep their size.
                    ImageMetaData newBitmap = GetImageFromFile(imgSrc, maxImageWidth);

                    // Requires a non-empty stream. A missing image is logged as "invalid image".
                    if (newBitmap != null && newBitmap.DataStream != null && newBitmap.DataStream.Length > 0)
                    {
                        try
                        {
                            newBitmap.DataStream.Position = 0;
                            // The using block releases the GDI+ bitmap as soon as the bytes are
                            // extracted, because the returned array does not depend on it.
                            using (System.Drawing.Bitmap currentReelRefImage = new System.Drawing.Bitmap(newBitmap.DataStream))
                            {
                                returnBitmap = GetPixelArray(currentReelRefImage, out width, out height);
                            }
                            // This image is not cached, so its stream is released right after
                            // decoding.
                            newBitmap.DataStream.Dispose();
                            newBitmap = null;
                        }
                        catch (Exception ex)
                        {
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Error,
                                this,
                                "GetDefectPixelArray", ex.ToString());
                            // On an exception the outputs keep whatever GetPixelArray last set,
                            // which is 0 unless the encoding finished.
                            returnBitmap = null;
                        }
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(
                            SyraTro.Logging.Log.LogType.Application,
                            SyraTro.Logging.Log.LogLevel.Error,
                            this, "GetDefectPixelArray", "invalid image");
                    }
                }
                else
                {
                    SyraTro.Logging.Log.Save(
                        SyraTro.Logging.Log.LogType.Application,
                        SyraTro.Logging.Log.LogLevel.Error,
                        this, "GetDefectPixelArray", "invalid param '" + imgSrc + "'");
                }
            }
            return returnBitmap;
        }


        /// <summary>
        /// Byte-Array des Images holen, wobei der Ausschnitt noch auf Ziel-Pixelgröße skaliert wird
        /// </summary>
        /// <param name="relStartX"></param>
        /// <param name="relStartY"></param>
        /// <param name="relWidth"></param>
        /// <param name="relHeight"></param>
        /// <returns></returns>
        private byte[] GetScaledPixelArray(System.Drawing.Bitmap bmpImage,
            double relStartX, double relStartY, double relWidth, double relHeight, int targetWidthPx, int targetHeightPx)
        {
            // Stays null for a null or zero-sized source and on any exception.
            byte[] returnBitmap = null;
            if (bmpImage != null && bmpImage.Width > 0 && bmpImage.Height > 0)
            {
                try
                {
                    // The source rectangle is truncated to pixels. For example, a 1000×600 image
                    // with part (0.1, 0.2, 0.4, 0.5) gives src (100, 120, 400, 300), and a target
                    // of 200×150 halves it. The target bitmap uses Format32bppRgb, and a zero or
                    // negative target size makes the Bitmap constructor throw, which ends in the
                    // catch below.
                    lock (this.lockAccessToImageData)
                    {
                        // Ausschnitt aus Quell-Bitmap
                        System.Drawing.Rectangle src = new System.Drawing.Rectangle(
                                (int)(relStartX * bmpImage.Width),
                                (int)(relStartY * bmpImage.Height),
                                (int)(relWidth * bmpImage.Width),
                                (int)(relHeight * bmpImage.Height));
                        // Ziel-Bitmap anlegen
                        System.Drawing.Bitmap targetBitmap = new System.Drawing.Bitmap(targetWidthPx, targetHeightPx, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                        // Ziel-Rechteck
                        System.Drawing.Rectangle target = new System.Drawing.Rectangle(0, 0, targetWidthPx, targetHeightPx);
                        // Skalierung, falls nötig, auf Gesamtbild ausüben, danach zurück in Arraystream wandeln
                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(targetBitmap))
                        {
                            // DrawImage stretches src onto the whole target rectangle. If the two
                            // aspect ratios differ, the image is distorted rather than padded.
                            graphics.DrawImage(bmpImage, target, src, System.Drawing.GraphicsUnit.Pixel);
                        }
                        int w, h;
                        // The scaled bitmap is re-encoded as BMP. Only the bytes are returned, and
                        // the size outputs are discarded.
                        returnBitmap = this.GetPixelArray(targetBitmap, out w, out h);
                    } // lock
                }
                catch (Exception ex)
                {
                    SyraTro.Logging.Log.Save(
                        SyraTro.Logging.Log.LogType.Application,
                        SyraTro.Logging.Log.LogLevel.Error,
                        this,
                        "GetScaledPixelArray", ex.ToString());
                    // Any failure in cropping, scaling or encoding returns null.
                    returnBitmap = null;
                }
            }
            else
            {
                // A null or zero-sized source is logged but not treated as an exception.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetScaledPixelArray", "invalid image");
            }
            return returnBitmap;
        }

        /// <summary>
        /// Pixel-Array aus Image gewinnen
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private byte[] GetPixelArray(System.Drawing.Bitmap img, out int width, out int height)
        {
            // Stays null for a null or zero-sized bitmap.
            byte[] returnBitmap = null;
            width = height = 0;
            // A null or empty bitmap leaves the outputs at 0 and the result null.
            if (img != null && img.Width > 0 && img.Height > 0)
            {
                try
                {
                    // Wir nehmen das ganze Bild
                    lock (this.lockAccessToImageData)
                    {
                        // und schreiben es in eine Array, das wir zurückgeben werden:
                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            // Encodes as a complete .bmp file, header included, regardless of the
                            // source format.
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                            // GetBuffer hands out the MemoryStream's internal array without
                            // copying. Its length can exceed the number of bytes written.
                            returnBitmap = ms.GetBuffer();
                            ms.Dispose();
                            // The size is reported only after a successful encoding, so it matches
                            // the returned bytes.
                            width = img.Width;
                            height = img.Height;
                        }
                    } // lock
                }
                catch (Exception ex)
                {
                    SyraTro.Logging.Log.Save(
                        SyraTro.Logging.Log.LogType.Application,
                        SyraTro.Logging.Log.LogLevel.Error,
                        this,
                        "GetScaledPixelArray", ex.ToString());
                    // On an exception the outputs stay 0, because they were reset at the start and
                    // set only after encoding.
                    returnBitmap = null;
                }
            }
            else
            {
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetScaledPixelArray", "invalid image");
            }
            return returnBitmap;
        }

        /// <summary>
        /// Bilddaten anhand eines Dateinamens holen
        /// </summary>
        /// <param name="file"></param>
        /// <param name="maxImageWidth"></param>
        /// <returns></returns>
        private ImageMetaData GetImageFromFile(string file, int maxImageWidth = 4096)
        {
            // The result is filled step by step and replaced by null on any failure.
            ImageMetaData res = new ImageMetaData();
            // Holds the channel stream in the remote case so it can be disposed once its content
            // has been copied.
            System.IO.Stream dataStream = null;
            try
            {
                lock (this.lockAccessToImageData)
                {
                    Stream dataStreamToProcess;
                    // Disk access needs both the local-server flag and an existing path. Otherwise
                    // the channel is asked, even when the flag is set.
                    if (this.isImageserverLocal && System.IO.File.Exists(file))
                    {
                        // Stays 1.0 unless the longer side exceeds maxImageWidth.
                        Double factor = 1.0;
                        using (System.IO.FileStream dataStreamFile = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            using (System.Drawing.Image img = System.Drawing.Bitmap.FromStream(dataStreamFile))
                            {
                                if (Math.Max(img.Width, img.Height) > maxImageWidth)
                                {
                                    // Scales the longer side down to the limit and keeps the
                                    // aspect ratio. For example, an 8192×4096 image with limit
                                    // 4096 gives factor 0.5, so the result is 4096×2048.
                                    factor = maxImageWidth / (double)Math.Max(img.Width, img.Height);
                                }
                                // Resizing to the computed size also runs with factor 1.0, so
                                // every local file is re-encoded.
                                using (var bitmap = new System.Drawing.Bitmap(img, (int)(img.Width * factor), (int)(img.Height * factor)))
                                {
                                    var stream = new MemoryStream();
                                    // Saved in the original file's format into a memory stream, so
                                    // the result no longer depends on the file, which is closed
                                    // when the using blocks end.
                                    bitmap.Save(stream, img.RawFormat);
                                    stream.Position = 0;
                                    res.DataStream = stream;
                                    dataStreamToProcess = stream;
                                }
                            }
                        }
                        // Nothing from the channel is used in this branch, so there is nothing to
                        // dispose later.
                        dataStream = null;
                    }
                    else
                    {
                        // lokaler Zugriff nicht möglich
                        res.DataStream = null;
                        // The channel's stream is used as delivered. maxImageWidth is not applied
                        // to it.
                        dataStream = this._channelImage.GetImageFromFilename(file, this._imgClient);
                        dataStreamToProcess = dataStream;
                    }
                    // A null stream from the channel is logged as "no image available".
                    if (dataStreamToProcess != null)
                    {
                        // Decoded only to learn the pixel size and, in the remote case, to
                        // re-encode the data.
                        using (System.Drawing.Image originalImage = System.Drawing.Bitmap.FromStream(dataStreamToProcess))
                        {
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.DebugDetail,
                                this, "GetImageFromFile",
                                "file: " + file + " Resolution: " + originalImage.HorizontalResolution + "|" + originalImage.RawFormat);
                            // In the local case these are the downscaled dimensions, which match
                            // the stored stream.
                            res.Width = originalImage.Width;
                            res.Height = originalImage.Height;
                            // A remote image is re-encoded as BMP into a MemoryStream, and the
                            // channel stream is disposed. This gives callers a rewindable stream
                            // that no longer depends on the channel.
                            if (res.DataStream == null && dataStream != null)
                            {
                                var ms = new MemoryStream();
                                originalImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                                res.DataStream = ms;
                                dataStream.Dispose();
                                dataStream = null;
                            }
                        }
                        // Every returned stream starts at position 0, ready for the next decoder.
                        if (res.DataStream != null && res.DataStream.Length > 0)
                        {
                            res.DataStream.Position = 0;
                        }
                        else
                        {
                            // An empty result stream is logged as "invalid image" and yields null.
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Error,
                                this, "GetImageFromFile", "invalid image: " + file);
                            res.DataStream.Dispose();
                            res = null;
                        }
                    }
                    else
                    {
                        SyraTro.Logging.Log.Save(
                            SyraTro.Logging.Log.LogType.Application,
                            SyraTro.Logging.Log.LogLevel.Error,
                            this, "GetImageFromFile", "no image available: " + file);
                        res = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any I/O, decoding or channel exception is logged and turned into null.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "GetImageFromFile", ex.ToString());
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Kopiert ein Bild vom Imageserver auf eine lokale Festplatte unter einem vorgegebenen Dateinamen
        /// </summary>
        /// <param name="remoteFile"></param>
        /// <param name="localFile"></param>
        /// <returns></returns>
        protected bool SaveImageToFile(string remoteFile, string localFile)
        {
            // Returns true only when the file has been copied or written. Every failure is logged
            // and returns false.
            try
            {
                lock (this.lockAccessToImageData)
                {
                    // A local file is copied directly, and an existing target is overwritten. A
                    // copy failure returns false at once without trying the channel.
                    if (this.isImageserverLocal && System.IO.File.Exists(remoteFile))
                    {
                        // Lokale Datei:
                        try
                        {
                            // überschreiben, falls bereits vorhanden: true
                            System.IO.File.Copy(remoteFile, localFile, true);
                        }
                        catch (Exception ex)
                        {
                            SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Error,
                                this, "SaveImageToFile", ex.ToString());
                            return false;
                        }
                        return true;
                    }

                    // The using block disposes the channel stream on every exit from the block.
                    using (System.IO.Stream dataStream = this._channelImage.GetImageFromFilename(remoteFile, this._imgClient))
                    {
                        if (dataStream != null)
                        {
                            // The target directory must already exist. It is not created, and the
                            // error entry puts the target path in the method-name field.
                            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(localFile)))
                            {
                                SyraTro.Logging.Log.Save(
                                SyraTro.Logging.Log.LogType.Application,
                                SyraTro.Logging.Log.LogLevel.Error,
                                this, string.Format("Image directory does not exist locally: '{0}'", localFile), "");

                                return false;
                            }
                            // File.Create truncates an existing file, so the remote copy
                            // overwrites it.
                            using (System.IO.FileStream localStream = System.IO.File.Create(localFile))
                            {
                                dataStream.CopyTo(localStream);
                            }
                            return true;
                        }
                        // A null stream from the channel is logged and returns false.
                        SyraTro.Logging.Log.Save(
                            SyraTro.Logging.Log.LogType.Application,
                            SyraTro.Logging.Log.LogLevel.Error,
                            this, "Remote image does not exist", "");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the channel or from file creation end here with false.
                SyraTro.Logging.Log.Save(
                    SyraTro.Logging.Log.LogType.Application,
                    SyraTro.Logging.Log.LogLevel.Error,
                    this, "SaveImageToFile", ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Bild-Ausschnitt über eine Bildausschnitt-Paarung bestimmen, je nach Richtung um 90° drehen und INT32RECT zurückgeben
        /// Rückgabe ist das Rechteck mit ganzen Pixelzahlen
        /// </summary>
        /// <param name="clipOrig"></param>
        /// <param name="dir"></param>
        /// <param name="allWidth"></param>
        /// <param name="allHeight"></param>
        /// <returns></returns>
        public Int32Rect IntRotateClip(Rect clipOrig, RotateClipDirection dir, double allWidth, double allHeight)
        {
            // Empty is the failure value, and callers test against it.
            Int32Rect returnRect = Int32Rect.Empty;
            Rect res = RotateClip(clipOrig, dir, allWidth, allHeight);
            if (res != Rect.Empty)
            {
                // Adding 0.5 before truncating rounds non-negative values to the nearest pixel.
                // For example, 179.6 becomes 180 and 179.4 becomes 179.
                returnRect = new Int32Rect((int)(res.X + 0.5), (int)(res.Y + 0.5), (int)(res.Width + 0.5), (int)(res.Height + 0.5));
            }
            return returnRect;
        }


        /// <summary>
        /// Bild-Ausschnitt über eine Bildausschnitt-Paarung bestimmen und je nach Richtung um 90° drehen
        /// Rückgabe ist das Rechteck in Fließkommazahlen
        /// </summary>
        /// <param name="clipOrig"></param>
        /// <param name="dir"></param>
        /// <param name="allWidth"></param>
        /// <param name="allHeight"></param>
        /// <returns></returns>
        public Rect RotateClip(Rect clipOrig, RotateClipDirection dir, double allWidth, double allHeight)
        {
            // Stays Empty when the clip fails the check or the direction is undef.
            Rect returnRect = Rect.Empty;
            // The check requires a positive size, a size no larger than the whole image and a
            // non-negative origin.
            if (clipOrig != Rect.Empty 
                && clipOrig.Width > 0.0 && clipOrig.Height > 0.0 
                && clipOrig.Width <= allWidth && clipOrig.Height <= allHeight 
                && clipOrig.X >= 0.0 && clipOrig.Y >= 0.0)
            {
                switch (dir)
                {
                    case RotateClipDirection.no:
                        returnRect = new Rect(clipOrig.X, clipOrig.Y, clipOrig.Width, clipOrig.Height);
                        break;
                    case RotateClipDirection.left:
                        // For left, the new x is the old y and the new y is the distance from the
                        // clip's right edge to the image's right edge. For example, a 1000×600
                        // image with clip (100, 120, 400, 300) gives (120, 500, 300, 400).
                        returnRect = new Rect(clipOrig.Y, allWidth - clipOrig.X - clipOrig.Width, clipOrig.Height, clipOrig.Width);
                        break;
                    case RotateClipDirection.right:
                        // For right, the new x is the distance from the clip's bottom edge to the
                        // image's bottom edge, and the new y is the old x. The same example gives
                        // (180, 100, 300, 400).
                        returnRect = new Rect(allHeight - clipOrig.Y - clipOrig.Height, clipOrig.X, clipOrig.Height, clipOrig.Width);
                        break;
                    case RotateClipDirection.down:
                        // For down, both offsets are measured from the far edges and the size is
                        // unchanged. The same example gives (500, 180, 400, 300).
                        returnRect = new Rect(allWidth - clipOrig.X - clipOrig.Width, allHeight - clipOrig.Y - clipOrig.Height, clipOrig.Width, clipOrig.Height);
                        break;
                }
            }
            return returnRect;
        }
    }
}
