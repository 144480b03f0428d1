using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Contains valid spectral color module settings from a certain start position over a position range.
    /// </summary>
    [DataContract]
    public class SpectralColorSettingsListData
    {
        /// <summary>
        /// List of Spectral Color settings.
        /// </summary>
        [DataMember]
        protected List<SpectralColorSettingsData> settingsValidList;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal SpectralColorSettingsListData()
        {
            // The list is created here, so Add can append without a null check; a deserialized
            // instance may still hold null.
            settingsValidList = new List<SpectralColorSettingsData>();
        }

        /// <summary>
        /// Gets the list of settings for each range. All settings overlays the sporadic inspection.
        /// </summary>
        public List<SpectralColorSettingsData> SettingsValidListInfo()
        {
            return settingsValidList;
        }

        /// <summary>
        /// Gets the settings information for a specified format number.
        /// </summary>
        /// <param name="formatNb">Format number.</param>
        /// <returns>The corresponding settings.</returns>
        public SpectralColorSettingsData GetSettingsData(UInt32 formatNb)
        {
            if (settingsValidList != null)
            {
                foreach (SpectralColorSettingsData settings in settingsValidList)
                {
                    // The first range containing the format number wins; later overlapping ranges
                    // are never returned.
                    if (settings.IsFormatIn(formatNb))
                    {
                        return settings;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Completes the settings data and calculates the abolute position in reel.
        /// </summary>
        /// <param name="posAccess">Complete reel coordinate access.</param>
        /// <param name="cutPosList">List with all cut positions.</param>
        internal void DetermineAbsPosAndEndOfStateData(ReelProtocolPositionAccessData posAccess,
            CutPositions cutPosList)
        {
            if (settingsValidList != null)
            {
                // Each entry is completed only once its successor is known, so completion lags one
                // step behind the loop.
                SpectralColorSettingsData formerSettings = null;
                foreach (SpectralColorSettingsData settings in settingsValidList)
                {
                    if (formerSettings != null)
                    {
                        formerSettings.CompleteAndCalcAbsPosition(settings, posAccess, cutPosList);
                    }
                    formerSettings = settings;
                }
                if (formerSettings != null)
                {
                    // The last entry has no successor and is completed with null.
                    formerSettings.CompleteAndCalcAbsPosition(null, posAccess, cutPosList);
                }
            }
        }

        /// <summary>
        /// Add contents of sporadic data container of a report.
        /// </summary>
        /// <param name="src">New sporadic data.</param>
        internal void Add(SpectralColorSettingsListData src)
        {
            if (src != null)
            {
                if (src.settingsValidList != null)
                {
                    foreach (SpectralColorSettingsData settings in src.settingsValidList)
                    {
                        // Entries are appended in arrival order without a duplicate check; the
                        // range completion relies on this order being the reel order.
                        settingsValidList.Add(settings);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a conventional report element.
        /// </summary>
        /// <param name="elName">Element name.</param>
        /// <returns>New report element.</returns>
        internal virtual ReportElement GetReportElem(string elName)
        {
            throw new ReelDataException("Not implemented");
        }
    }
}
