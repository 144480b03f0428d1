/*
 * Keeps one image's location data: a file name under a protocol directory, a resolution, the
 * image's clip rectangle in original format coordinates, and an optional position-access object
 * that does every coordinate transform. CompleteCoordinatesInfo attaches that object and
 * normalizes the clip. It has to run before AdaptedOrig, SectionUpperLeftOrigin or any
 * intersection call, because those throw ReelDataException while the object is null. The
 * intersection path takes a section in upper-left coordinates and maps it into original format
 * coordinates. It then intersects that with the image clip and returns the overlap both as
 * fractions of the image and as a rectangle relative to the section's upper-left corner.
 */
using SyraTro.Logging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// An Image with the file name, orig resolution in LPmm and section orig coords
    /// </summary>
    [DataContract]
    public class ImageLocData
    {
        /// <summary>
        /// Bare file name; Name joins it with protocolDir to form the full path.
        /// </summary>
        [DataMember]
        protected string name;
        [DataMember]
        protected string protocolDir;
        /// <summary>
        /// orig resolution in pixel / m (aka LPmm * 1000)
        /// </summary>
        [DataMember]
        protected ushort resolution;
        /// <summary>
        /// Image clip in original format coordinates; it stays Rect.Empty until
        /// CompleteCoordinatesInfo sets it, and it is the base for every relative value computed
        /// below.
        /// </summary>
        [DataMember]
        protected Rect imgSection;
        /// <summary>
        /// Some optional  basic positioning data
        /// </summary>
        [DataMember]
        ProtocolFormatPositionAccessData locPosAccess;

        /// <summary>
        /// Leaves imgSection empty, so a later CompleteCoordinatesInfo substitutes the full
        /// standard format section for it.
        /// </summary>
        protected ImageLocData()
        {
            name = null;
            protocolDir = null;
            resolution = 0;
            imgSection = Rect.Empty;
            locPosAccess = null;
        }
        /// <summary>
        /// Only name and directory are known here; resolution stays 0 and the coordinates wait for
        /// CompleteCoordinatesInfo.
        /// </summary>
        internal ImageLocData( string imgName, string protDir)
        {
            name = imgName;
            protocolDir = protDir;
            resolution = 0;
            imgSection = Rect.Empty;
            locPosAccess = null;
        }
        /// <summary>
        /// Delegates to copy, so a null src yields an object whose fields all stay unset.
        /// </summary>
        protected ImageLocData( ImageLocData src)
        {
            copy( src);
        }
#region basic (de)serialization and access control methods
        [DataMember]
        public string Name
        {
            get
            {
                // Path.Combine returns name alone when it is already rooted. Otherwise, for
                // example, directory "prot" and name "a.tif" become "prot\a.tif", which
                // GetFullPath then resolves against the process working directory.
                var ret = System.IO.Path.GetFullPath(
                        System.IO.Path.Combine( protocolDir, name));
                return ret;
            }
            // The empty setter only lets the serializer handle the property; incoming values are
            // dropped and the fields remain the source of the value.
            private set { } // allow deserialization
        }
        [DataMember]
        public ushort Resolution //private set
        { get { return resolution; } private set { } }

        /// <summary>
        /// Access to the original image clip Rect in the original all data orientation.
        /// The Image as it was acquired from the real machine.
        /// </summary>
        [DataMember]
        internal Rect OrigImgClip //private set
        { get { return imgSection; } private set { } }
        /// <summary>
        /// Access to the image clip Rect with data adapted to current data reqisitor
        /// </summary>
        [DataMember]
        internal Rect AdaptedOrig //private set
        {
            get
            {
                if( locPosAccess != null)
                {
                    // The stored original clip is not changed; only the returned copy is mapped
                    // into the current direction.
                    return locPosAccess.TransForwardSectionToCurrDirectionWithoutClip( imgSection);
                }
                else
                {
                    throw new ReelDataException( "LocPosData required, but not present");
                }
            }
            private set { }
        }
        [DataMember]
        public Rect SectionUpperLeftOrigin //private set
        {
            get
            {
                if( locPosAccess != null)
                {
                    return locPosAccess.TransForwardSectionToUpperLeftCoords( imgSection);
                }
                else
                {
                    throw new ReelDataException( "LocPosData required, but not present");
                }
            }
            private set { }
        }
#endregion

#region increase pos data and output format sub section data
        /// <summary>
        /// Returns null when the area misses the image; otherwise the area's own width and height
        /// travel along with the relative start, size, clip and direction flag.
        /// </summary>
        public PartImageInfo ImgIntersectPart( Rect areaSect)
        {
            PartImageInfo ret = null;
            Rect imgClipRect;
            double[] relStart;
            double[] relSize;
            bool dirFlag;

            if( Intersect( areaSect, out imgClipRect, out relStart, out relSize, out dirFlag))
            {
                double[] sz = new double[] { areaSect.Width, areaSect.Height };
                ret = new PartImageInfo( sz, relStart, relSize, imgClipRect, dirFlag); 
            }
            return ret;
        }
        public PartImageInfo FormatImgIntersectPart()
        {
            // Without position access this yields Rect.Empty, so the call ends in the exception
            // below rather than in an intersection.
            Rect imgClipRect = GetCurentFormatUpperLeftCoords();
            if( imgClipRect != Rect.Empty)
            {
                return ImgIntersectPart( imgClipRect);
            }
            else
            {
                throw new ReelDataException( "FormatImgClipRect not defined");
            }
        }
        protected Rect GetCurentFormatUpperLeftCoords()
        {
            if( locPosAccess != null)
            {
                return locPosAccess.CurrentUpperLeftFormatSection;
            }
            return Rect.Empty;
        }
        bool Intersect( Rect givenSection, out Rect imgClipInSection, out double[] relStart, 
                out double[] relSize, out bool dirFlag)
        {
            imgClipInSection = Rect.Empty;
            relStart = null;
            relSize = null;
            dirFlag = false;
            // An empty section returns false before any transform is attempted, so this case needs
            // no position access.
            if( givenSection == Rect.Empty) { return false; }

            Rect defClipInSection = Rect.Empty;
            // Passing Rect.Empty as the second section makes CalcIntersectClips check only the
            // image clip.
            return CalcIntersectClips( givenSection, Rect.Empty, out imgClipInSection, 
                    out defClipInSection, out relStart, out relSize, out dirFlag);
        }
        protected bool Intersect( Rect givenSection, Rect defSectionUpperLeftOrigin, out Rect imgClipInSection, 
                out Rect defClipInSection, out double[] relStart, out double[] relSize, out bool dirFlag)
        {
            imgClipInSection = Rect.Empty;
            defClipInSection = Rect.Empty;
            relStart = null;
            relSize = null;
            dirFlag = false;
            if( givenSection == Rect.Empty) { return false; }

            Rect defSectionIntersect = Rect.Empty;
            // Unlike the overload above, an empty or non-overlapping second section makes the
            // result false; an overlapping one is first cut down to its part inside givenSection.
            if( defSectionUpperLeftOrigin!=Rect.Empty)
            {
                if( defSectionUpperLeftOrigin.IntersectsWith( givenSection))
                {
                    defSectionIntersect = new Rect( defSectionUpperLeftOrigin.X, defSectionUpperLeftOrigin.Y,
                            defSectionUpperLeftOrigin.Width, defSectionUpperLeftOrigin.Height);
                    defSectionIntersect.Intersect( givenSection);
                    return CalcIntersectClips( givenSection, defSectionIntersect, out imgClipInSection,
                            out defClipInSection, out relStart, out relSize, out dirFlag);
                }
            }
            return false;
        }
        protected bool Intersect( Rect givenSection, PolygonInFormatAllData defPolygons, out Rect imgClipInSection, 
                out Rect defClipInSection, out double[] relStart, out double[] relSize, out bool dirFlag)
        {
            imgClipInSection = Rect.Empty;
            defClipInSection = Rect.Empty;
            relStart = null;
            relSize = null;
            dirFlag = false;
            if( givenSection == Rect.Empty) { return false; }

            Rect defSectionIntersect = Rect.Empty;
            if( defPolygons != null)
            {
                // Without polygons the section stays empty and the result is false.
                defSectionIntersect = defPolygons.Intersect( givenSection);
            }
            if( defSectionIntersect != Rect.Empty)
            {
                return CalcIntersectClips( givenSection, defSectionIntersect, out imgClipInSection,
                        out defClipInSection, out relStart, out relSize, out dirFlag);
            }
            return false;
        }
        bool CalcIntersectClips( Rect givenSection, Rect defSectionIntersect, out Rect imgClipInSection, 
                out Rect defClipInSection, out double[] relStart, out double[] relSize, out bool dirFlag)
        {
            imgClipInSection = Rect.Empty;
            defClipInSection = Rect.Empty;
            relStart = null;
            relSize = null;
            dirFlag = false;
            bool ret = false;
            Rect defSection = Rect.Empty;
            Rect upperLeftSection = Rect.Empty;
            Rect defSectionUpperLeftOrigin = Rect.Empty;

            if( locPosAccess != null)
            {
                // givenSection is mapped into original format coordinates. Mapping that result
                // back to upper-left coordinates gives the origin that both output clips are made
                // relative to.
                defSection = locPosAccess.TransSectionFromUpperLeftCoordsAndDirection( givenSection);
                upperLeftSection = locPosAccess.TransForwardSectionToUpperLeftCoords( defSection);
                if( defSectionIntersect != Rect.Empty)
                {
                    defSectionUpperLeftOrigin = locPosAccess.TransSectionFromUpperLeftCoordsAndDirection( defSectionIntersect);
                }
                // dirFlag reports the turn direction mode as it stands when the clip is computed,
                // and it is set even if no overlap is found.
                dirFlag = locPosAccess.TurnDirectionMode;
            }
            else
            {
                throw new ReelDataException( "LocPosData required, but not present");
            }
            var clipRect = Rect.Intersect( imgSection, defSection);
            if( clipRect != Rect.Empty)
            {
                // Example: imgSection (100,0,200,50) and clipRect (150,10,100,20) give relStart
                // {0.25, 0.2} and relSize {0.5, 0.4}.
                relStart = new double[2] { (clipRect.X - imgSection.X) / imgSection.Width, (clipRect.Y - imgSection.Y)
                        / imgSection.Height };
                relSize = new double[2] { clipRect.Width / imgSection.Width, clipRect.Height / imgSection.Height };
                imgClipInSection = locPosAccess.TransForwardSectionToUpperLeftCoords( clipRect);
                // Shifting by the section's upper-left corner makes the clip relative to that
                // section rather than to the whole format.
                imgClipInSection.Offset( -upperLeftSection.X, -upperLeftSection.Y);
                ret = true;
            }

            if( defSectionIntersect != Rect.Empty)
            {
                var def = Rect.Intersect( defSection, defSectionUpperLeftOrigin);
                if( def != Rect.Empty)
                {
                    defClipInSection = locPosAccess.TransForwardSectionToUpperLeftCoords( def);
                    defClipInSection.Offset( -upperLeftSection.X, -upperLeftSection.Y);
                }
                else
                {
                    // A found image clip does not count when the second section has no overlap;
                    // the out values already set are left as they are.
                    ret = false;
                }
            }
            return ret;
       }
#endregion

        internal void CompleteCoordinatesInfo( ProtocolFormatPositionAccessData posAccess)
        {
            locPosAccess = posAccess;
            // An empty clip means the image covers the standard full format; a set clip is
            // converted only if it is not already in original format coordinates.
            if( imgSection == Rect.Empty)
            {
                imgSection = posAccess.StandardFullFormatSection;
            }
            else
            {
                if( !posAccess.IsSectionInOrigFormat( imgSection))
                {
                    imgSection = posAccess.AdaptToOrigFormat( imgSection);
                }
            }
        }
         internal void CompleteCoordinatesInfoWithSection( FullSectionCoords imgClipRect,
                 ReelProtocolPositionAccessData posAccess)
        {
            // The section is set first, so CompleteCoordinatesInfo adapts it instead of replacing
            // it with the full format, unless OriginalSection returned an empty rect.
            imgSection = imgClipRect.OriginalSection();
            CompleteCoordinatesInfo( posAccess);
        }
        protected void copy( ImageLocData src)
        {
            // resolution and imgSection are reset even for a null src, while name, protocolDir and
            // locPosAccess then keep their current values.
            resolution = 0;
            imgSection = Rect.Empty;
            if( src != null)
            {
                name = src.name;
                protocolDir = src.protocolDir;
                resolution = src.resolution;
                imgSection = src.imgSection;
                locPosAccess = src.locPosAccess;
            }
        }
        /// <summary>
        /// The base class has no report form and always throws here; the method is virtual so
        /// derived types can supply one.
        /// </summary>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException( "Call of GetReportElem  not implemented!");
        }
    }//end of class ImageLocData

}
