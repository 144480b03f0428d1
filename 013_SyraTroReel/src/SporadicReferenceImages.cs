using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Base class of all inspection module specific reference image definitions.
    /// </summary>
    [DataContract]
    public class SporadicReferenceImages
    {
        /// <summary>
        /// List of all referenced sporadic images.
        /// </summary>
        [DataMember]
        protected Dictionary<string, ImageLocData> refImgs;

        /// <summary>
        /// Module identifier prefix.
        /// </summary>
        [DataMember]
        private string idPrefix;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal SporadicReferenceImages()
        {
            // idPrefix starts empty, never null.
            refImgs = new Dictionary<string, ImageLocData>();
            idPrefix = "";
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="src">Source reference images.</param>
        protected SporadicReferenceImages(SporadicReferenceImages src)
            : this()
        {
            if (src != null)
            {
                // Add needs refImgs, which the chained this() has already created.
                Add(src);
                idPrefix = src.idPrefix;
            }
        }

        /// <summary>
        /// Gets all reference image keys.
        /// </summary>
        /// <returns>list with all refID keys.</returns>
        public List<string> GetAllKeys()
        {
            return refImgs.Keys.ToList();
        }

        /// <summary>
        /// Gets the image data for a specified reference image id.
        /// </summary>
        /// <param name="refImgId">Reference image id.</param>
        /// <returns>Image data for a sporadic image.</returns>
        public ImageLocData GetReferenceImageData(string refImgId)
        {
            if (refImgs != null)
            {
                // A null refImgId with a non-empty dictionary makes ContainsKey throw; an empty
                // dictionary returns null first.
                if (refImgs.Count > 0)
                {
                    if (refImgs.ContainsKey(refImgId))
                    {
                        return refImgs[refImgId];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Completes the image data with relative and absolute position information.
        /// </summary>
        /// <param name="posAccess">Needed reel element information.</param>
        internal void CompleteData(string idPre, ReelProtocolPositionAccessData posAccess)
        {
            if (idPre != null)
            {
                idPrefix = idPre;
            }
            else
            {
                idPrefix = "";
            }
            if (refImgs != null)
            {
                foreach (ImageLocData imgData in refImgs.Values)
                {
                    imgData.CompleteCoordinatesInfo(posAccess);
                }
            }
        }

        /// <summary>
        /// Completes the image data with relative and absolute position information and clipped section sizes.
        /// </summary>
        /// <param name="refImgClipCoords">All clipped coordinate sections by id.</param>
        /// <param name="posAccess">Needed reel element information.</param>
        internal void CompleteDataWithSection(string idPre, Dictionary<string, FullSectionCoords> refImgClipCoords,
            ReelProtocolPositionAccessData posAccess)
        {
            if (idPre != null)
            {
                idPrefix = idPre;
            }
            else
            {
                idPrefix = "";
            }
            if (refImgs != null)
            {
                foreach (KeyValuePair<string, ImageLocData> refInfo in refImgs)
                {
                    // Images without a clipped section get the plain coordinate completion
                    // instead. refImgClipCoords must not be null while images exist.
                    if (refImgClipCoords.ContainsKey(refInfo.Key))
                    {
                        refInfo.Value.CompleteCoordinatesInfoWithSection(refImgClipCoords[refInfo.Key], posAccess);
                    }
                    else
                    {
                        refInfo.Value.CompleteCoordinatesInfo(posAccess);
                    }
                }
            }
        }

        /// <summary>
        /// Add contents of sporadic data container of a report.
        /// </summary>
        /// <param name="src">New sporadic data.</param>
        internal void Add(SporadicReferenceImages src)
        {
            if (src != null)
            {
                if (src.refImgs != null)
                {
                    foreach (KeyValuePair<string, ImageLocData> keyVal in src.refImgs)
                    {
                        // On a duplicate reference id the first image added is kept.
                        if (!refImgs.ContainsKey(keyVal.Key))
                        {
                            refImgs.Add(keyVal.Key, keyVal.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a conventional report element.
        /// </summary>
        /// <returns>New report element.</returns>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("Not implemented");
        }
    }
}
