namespace SyraTro.Reel
{
    using SyraTro.Logging;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using System;

    /// <summary>
    /// Per-lane or per-status length totals that keep defect length apart from the whole length,
    /// each split into active and inactive parts. Built from one defect figure and one status
    /// figure, and summed across protected sections with Add.
    /// </summary>
    [DataContract]
    public class StatisticsAllLenData
    {
        #region Member variables

        [DataMember]
        private double activeDefLength;

        [DataMember]
        private double inactiveDefLength;

        [DataMember]
        private double activeLength;

        [DataMember]
        private double inactiveLength;

        #endregion Member variables

        #region Constructor/Destructor

        internal StatisticsAllLenData()
        {
            // All four lengths start at zero, so a null argument to the two-argument constructor
            // leaves an all-zero record rather than a partial one.
            activeDefLength = inactiveDefLength = activeLength = inactiveLength = 0d;
        }

        internal StatisticsAllLenData(StatisticsLenData defLength, StatisticsLenData statusLength): this()
        {
            // Both inputs are needed. If either is null, every length stays zero, including the
            // status lengths from the argument that was given.
            if (defLength != null)
            {
                if (statusLength != null)
                {
                    activeDefLength = defLength.ActiveLength;
                    inactiveDefLength = defLength.InactiveLength;
                    activeLength = statusLength.ActiveLength;
                    inactiveLength = statusLength.InactiveLength;
                    // Cas où tous les  défauts ne sont pas forcément acttifs 
                    // => active def length is <= to active length sional, on corrige les valeurs des longueurs brutes
                    if (activeDefLength > activeLength)
                    {
                        activeDefLength = activeLength;
                    }
                    if (inactiveDefLength > inactiveLength)
                    {
                        inactiveDefLength = inactiveLength;
                    }
                }
            }
        }

        #endregion Constructor/Destructor

        #region Private methods

        /// <summary>
        /// The active length with no defect on it. It is not negative right after construction
        /// because of the clamp, but Add sums raw values without clamping again.
        /// </summary>
        private double ActiveGoodLength()
        {
            return activeLength - activeDefLength;
        }

        private double InactiveNoDef()
        {
            return inactiveLength - inactiveDefLength;
        }

        private double AllLength()
        {
            return activeLength + inactiveLength;
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Sums the four raw lengths field by field. A null argument is ignored. The defect length
        /// is not clamped again here, so the sum is only bounded if each added record was.
        /// </summary>
        internal void Add(StatisticsAllLenData toAdd)
        {
            if (toAdd != null)
            {
                activeDefLength += toAdd.activeDefLength;
                inactiveDefLength += toAdd.inactiveDefLength;
                activeLength += toAdd.activeLength;
                inactiveLength += toAdd.inactiveLength;
            }
        }

        /// <summary>
        /// Donne les longueurs totales divisées par le diviseur passé en paramètre
        /// </summary>
        /// <param name="divider">Diviseur à appliquer</param>
        /// <returns>Les longueurs totales divisées par le diviseur</returns>
        public StatisticsDividerAllLenData GetDividerLengthData(double divider)
        {
            double activeDef = 0d;
            double activeG = 0d;
            double inactiveDef = 0d;
            double inactiveG = 0d;
            double inactiveC = 0d;
            double activeC = 0d;
            double totalLen = 0d;

            // Defect lengths are rounded up to a whole number of units, so any defect, however
            // short, counts as at least one unit. Every other length is rounded to two decimals,
            // with halves away from zero. With divider 1000, an active defect length of 1 gives 1,
            // while an active length of 1234 gives 1.23.
            activeDef = Math.Ceiling(activeDefLength / divider);
            activeG = Math.Round(activeLength / divider, 2, MidpointRounding.AwayFromZero);
            inactiveDef = Math.Ceiling(inactiveDefLength / divider);
            inactiveC = Math.Round(inactiveLength / divider, 2, MidpointRounding.AwayFromZero);
            activeC = Math.Round(ActiveGoodLength() / divider, 2, MidpointRounding.AwayFromZero);
            inactiveG = Math.Round(InactiveNoDef() / divider, 2, MidpointRounding.AwayFromZero);
            totalLen = Math.Round(AllLength() / divider, 2, MidpointRounding.AwayFromZero);
            // Rounding each part separately can make the parts add up to more than the rounded
            // total. The order of these corrections matters. Inactive is trimmed first against the
            // total. Active defects are bounded by active. Active good is trimmed against what is
            // left of active. The same is then done for the inactive pair.
            if ((activeG + inactiveC) > totalLen)
            {
                inactiveC = CorrectedLength(inactiveC, totalLen - activeG);
            }
            // Because defects are rounded up, they can exceed the rounded length that holds them.
            // For example, active length 500 and active defects 500 with divider 1000 give activeG
            // 0.5 but activeDef 1, which is cut back to 0.5.
            if (activeDef > activeG)
            {
                activeDef = CorrectedLength(activeDef, activeG);
            }
            if ((activeDef + activeC) > activeG)
            {
                activeC = CorrectedLength(activeC, activeG - activeDef);
            }
            if (inactiveDef > inactiveC)
            {
                inactiveDef = CorrectedLength(inactiveDef, inactiveC); 
            }
            if ((inactiveDef + inactiveG) > inactiveC)
            {
                inactiveG = CorrectedLength(inactiveG, inactiveC - inactiveDef);
            }

            // Only the defect, good and total values go out. activeG and inactiveC are used as
            // bounds only and are not passed on.
            return new StatisticsDividerAllLenData(divider, activeDef, inactiveDef, activeC, inactiveG, totalLen);
        }

        /// <summary>
        /// Returns the remaining length when the value is bigger than it. Otherwise, or when the
        /// remaining length is negative, it returns 0. This means a value that already fits is also
        /// turned into 0. Callers only use it after checking that the value overflows.
        /// </summary>
        private static double CorrectedLength(double singleLen, double remainingLength)
        {
            if (remainingLength >= 0)
            {
                if (singleLen > remainingLength)
                {
                    return remainingLength;
                }
            }
            return 0;
        }

        #endregion Public methods
    }

    /// <summary>
    /// Classe de gestion des statistiques du rouleau
    /// </summary>
    [DataContract]
    public class ReelStatistics
    {
        #region Member variables

        /// <summary>
        /// Liste des ProtData
        /// </summary>
        [DataMember]
        private List<ProtStatistics> protStatistics;

        #endregion Member variables

        #region Constructor/Destructor

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        internal ReelStatistics()
        {
            // Protected section statistics are kept in the order they are added. GetTotalLength
            // and the auto status type both read the status type from the first entry.
            protStatistics = new List<ProtStatistics>();
        }

        /// <summary>
        /// Constructeur de copie
        /// </summary>
        /// <param name="src"> Objet source </param>
        protected ReelStatistics(ReelStatistics src)
        {
            if (src != null)
            {
                // The list itself is shared with the source, not copied, so an Add on either
                // object is seen by the other.
                protStatistics = src.protStatistics;
            }
            else
            {
                protStatistics = new List<ProtStatistics>();
            }
        }

        #endregion Constructor/Destructor

        #region Public methods

        /// <summary>
        /// Methode pour Ajouter un ProtData à la liste.
        /// </summary>
        /// <param name="newElem"> Nouveau ProtData </param>
        internal void Add(ProtStatistics newElem)
        {
            // The list can be null after deserialization, because DataContract does not run the
            // constructor. It is created here the first time it is needed.
            if (protStatistics == null)
            {
                protStatistics = new List<ProtStatistics>();
            }
            protStatistics.Add(newElem);
        }

        /// <summary>
        /// Cette fonction retourne les longueurs des 100MacuDefectInfos du rouleau par lane
        /// </summary>
        /// <param name="calcUses">
        /// Si vrai, l'utilisation est appliquée sur prots qui ne sont pas terminés
        /// </param>
        /// <returns>
        /// Dictionary<string, StatisticsAllLenData>: dictionnaire des longueurs par lane
        /// </returns>
        public Dictionary<string, StatisticsAllLenData> GetAllDef100MacuLengthsByLane(bool calcUses)
        {
            Dictionary<string, Dictionary<string, StatisticsAllLenData>> retDictData;
            retDictData = GetAllLengthsPerLane(calcUses, InspectionModules.Defect, DataToUseType.Defects100AndMacu);
            // An empty dictionary, never null, is returned when there are no sections or when no
            // entry exists for the requested data type.
            if (retDictData != null)
            {
                // The outer key is the data type name, so the lookup uses the enum's ToString.
                if (retDictData.ContainsKey(DataToUseType.Defects100AndMacu.ToString()))
                {
                    return retDictData[DataToUseType.Defects100AndMacu.ToString()];
                }
            }
            return new Dictionary<string, StatisticsAllLenData>();
        }

        /// <summary>
        /// Cette fonction retourne les longueurs des maculatures du rouleau par lane pour le module passé en paramètre
        /// </summary>
        /// <param name="calcUses">
        /// Si vrai, l'utilisation est appliquée sur prots qui ne sont pas terminés
        /// </param>
        /// <param name="module">Module passé en paramètre</param>
        /// <returns>
        /// Dictionary<string, StatisticsAllLenData>: dictionnaire des longueurs par lane
        /// </returns>
        public Dictionary<string, StatisticsAllLenData> GetMacuLengthByLaneAndStatus(bool calcUses, InspectionModules module)
        {
            Dictionary<string, Dictionary<string, StatisticsAllLenData>> retDictData;
            retDictData = GetAllLengthsPerLane(calcUses, module, DataToUseType.Macu);
            if (retDictData != null)
            {
                if (retDictData.ContainsKey(DataToUseType.Macu.ToString()))
                {
                    return retDictData[DataToUseType.Macu.ToString()];
                }
            }
            return new Dictionary<string, StatisticsAllLenData>();
        }

        /// <summary>
        /// Cette fonction retourne les longueurs des 100MacuDefectInfos du rouleau par lane
        /// </summary>
        /// <param name="calcUses">
        /// Si vrai, l'utilisation est appliquée sur prots qui ne sont pas terminés
        /// </param>
        /// <returns>
        /// Dictionary<string, StatisticsAllLenData>: dictionnaire des longueurs par lane
        /// </returns>
        public Dictionary<string, Dictionary<string, StatisticsAllLenData>> GetDef100ClassesLengthsByLane(bool calcUses)
        {
            return GetAllLengthsPerLane(calcUses, InspectionModules.Defect100Classes, DataToUseType.Defects100ClassesAndMacu);
        }

        /// <summary>
        /// Cette fonction retourne le longueur total du rouleau pour le type de statut valide de la première protection
        /// </summary>
        /// <param name="isUsesStat">Si vrai, l'utilisation est appliquée sur prots qui ne sont pas terminés</param>
        /// <returns></returns>
        public double GetTotalLength(bool isUsesStat)
        {
            double totLength = 0d;
            if (protStatistics != null)
            {
                if (protStatistics.Any())
                {
                    // The status type comes from the first section and is applied to every
                    // section. When it is undef, the result is 0 even if the other sections have
                    // data.
                    InspectionModules type = protStatistics[0].GetValidStatusType();
                    if (type != InspectionModules.undef)
                    {
                        foreach (ProtStatistics curr in protStatistics)
                        {
                            totLength += curr.GetTotalLength(isUsesStat, type);
                        }
                    }
                }
            }
            return totLength; 
        }

        /// <summary>
        /// Cette fonction retourne le longueur totale du rouleau pour le module quality Inspection
        /// </summary>
        /// <returns></returns>
        public double GetCurrReelLength()
        {
            // Returns 0 when there is no section. Otherwise it returns the active plus the
            // inactive length summed over the quality inspection statuses of all sections.
            StatisticsLenData stData = GetCurrReelLengthByStatus(InspectionModules.qualityInspection);
            if (stData != null)
            {
                return stData.ActiveLength + stData.InactiveLength;
            }
            return 0d;
        }

        /// <summary>
        /// Cette fonction retourne la longueur totale du rouleau pour le module passé en paramètre
        /// </summary>
        /// <param name="type">module</param>
        /// <returns></returns>
        public StatisticsLenData GetCurrReelLengthByStatus(InspectionModules type)
        {
            // Returns null when there is no section, and an empty StatisticsLenData when sections
            // exist but none gives data. Callers must check both cases.
            StatisticsLenData retData = null;
            if (protStatistics != null)
            {
                if (protStatistics.Any())
                {
                    retData = new StatisticsLenData();
                    StatisticsLenData currData = null;
                    // auto is resolved from the first section only, and that same type is then
                    // used for all of them.
                    if (type == InspectionModules.auto)
                    {
                        type = protStatistics[0].GetValidStatusType();
                    }
                    foreach (ProtStatistics curr in protStatistics)
                    {
                        currData = curr.GetCurrReelLengthByStatus(type);
                        if (currData != null)
                        {
                            retData.Add(currData);
                        }
                    }
                }
            }
            return retData;
        }


        /// <summary>
        /// Cette fonction retourne des structures ReportArea (détail des start/end) dans un dictionnaire par postion de lane
        /// (pour report 100MacuDefectInfo)
        /// </summary>
        /// <returns>Dictionary<string, List<ReportArea>></returns>
        public Dictionary<string, List<ReportArea>> GetDefect100MacuAreasByLane(out bool lanePosAscending)
        {
            Dictionary<string, List<ReportArea>> retDict = null;
            // Only the value from the last section in the list is kept, because each section
            // overwrites it. It stays false when there is no section.
            lanePosAscending = false;
            if (protStatistics != null)
            {
                if (protStatistics.Any())
                {
                    retDict = new Dictionary<string, List<ReportArea>>();
                    foreach (ProtStatistics prot in protStatistics)
                    {
                        Dictionary<string, List<ReportArea>> retProtDict = prot.GetAllDefect100MacuReportAreaPerLane(out lanePosAscending);
                        foreach (KeyValuePair<string, List<ReportArea>> kv in retProtDict)
                        {
                            if (retDict.ContainsKey(kv.Key))
                            {
                                retDict[kv.Key].AddRange(kv.Value);
                            }
                            else
                            {
                                // The list of the first section is stored as it is, so later
                                // AddRange calls append to the list that section returned.
                                retDict.Add(kv.Key, kv.Value);
                            }
                        }
                    }
                }
            }
            return retDict;
        }

        /// <summary>
        /// Donne la liste des MeasAreaDetailsData
        /// </summary>
        /// <returns>List<MeasAreaDetailsData></returns>
        public List<MeasAreaDetailsData> GetMeasAreaDetails()
        {
            // Returns null when the list is null, and an empty list when there is no section.
            List<MeasAreaDetailsData> retList = null;
            if (protStatistics != null)
            {
                retList = new List<MeasAreaDetailsData>();
                foreach (ProtStatistics prot in protStatistics)
                {
                    retList.AddRange(prot.GetMeasAreaDetails());
                }
            }
            return retList;
        }

        public void GetSampleMeasStats(InspectionModules type, out int nbGood, out int nbFail)
        {
            // The counts are int and are summed over all sections, with no overflow check.
            nbGood = nbFail = 0;
            if (protStatistics != null)
            {
                int nbGoodTmp, nbFailTmp;
                foreach (ProtStatistics prot in protStatistics)
                {
                    prot.GetSampleMeasStats(type, out nbGoodTmp, out nbFailTmp);
                    nbGood += nbGoodTmp;
                    nbFail += nbFailTmp;
                }
            }
        }

        /// <summary>
        /// Méthode pour retourner les infos spécifiques pour StatusArea des protections du rouleau
        /// </summary>
        /// <param name="type">type d'info pas aux status</param>
        /// <returns>List<StatusAreaData></returns>
        internal List<StatusAreaData> GetStatusAreaData(InspectionModules type)
        {
            // Returns null only when the section list is null. A section that returns null is
            // skipped.
            List<StatusAreaData> retList = null;
            if (protStatistics != null)
            {
                retList = new List<StatusAreaData>();
                foreach (ProtStatistics prot in protStatistics)
                {
                    List<StatusAreaData> retProtList = prot.GetStatusAreaData(type);
                    if (retProtList != null)
                    {
                        retList.AddRange(retProtList);
                    }
                }
            }
            return retList;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Méthode pour obtenir la longueur totale du rouleau et les longueurs des progressions,complétudes et zones
        /// </summary>
        /// <param name="isUsesStat">true pour appliquer les utilisations aux insepctions qui ne sont pas terminées</param>
        /// <param name="moduleType">Type de module de maculature</param>
        /// <param name="dataType">type de données à recalculer</param>
        /// <returns> Dictionary<string, Dictionary<string, StatisticsAllLenData>></returns>
        private Dictionary<string, Dictionary<string, StatisticsAllLenData>> GetAllLengthsPerLane(bool isUsesStat, InspectionModules moduleType, DataToUseType dataType)
        {
            Dictionary<string, Dictionary<string, StatisticsAllLenData>> retDict = null;
            if (protStatistics != null)
            {
                // Merges at two levels. Outer keys are data type names and inner keys are lanes.
                // Matching lanes are summed with StatisticsAllLenData.Add.
                retDict = new Dictionary<string, Dictionary<string, StatisticsAllLenData>>();
                Dictionary<string, Dictionary<string, StatisticsAllLenData>> retProtDict = null;
                //On parcourt toutes les ProtData
                foreach (ProtStatistics curr in protStatistics)
                {
                    retProtDict = curr.GetAllLengthsPerLane(isUsesStat, moduleType, dataType);
                    if (retProtDict != null)
                    {
                        foreach (KeyValuePair<string, Dictionary<string, StatisticsAllLenData>> kv in retProtDict)
                        {
                            //Laned déjà ajoutée?  (tout le temps sauf première fois)
                            if (retDict.ContainsKey(kv.Key))
                            {
                                foreach (KeyValuePair<string, StatisticsAllLenData> kv2 in kv.Value)
                                {
                                    if (retDict[kv.Key].ContainsKey(kv2.Key))
                                    {
                                        // Add changes in place the record that the first section
                                        // returned, so the section's own data is changed as totals
                                        // grow.
                                        retDict[kv.Key][kv2.Key].Add(kv2.Value);
                                    }
                                    else
                                    {
                                        retDict[kv.Key].Add(kv2.Key, kv2.Value);
                                    }
                                }
                            }
                            else
                            {
                                // The first section's inner dictionary is stored by reference.
                                // Later lanes are added into that same dictionary.
                                retDict.Add(kv.Key, kv.Value);
                            }
                        }
                    }
                }
            }

            return retDict;
        }

        #endregion Private methods

        /// <summary>
        /// petite classe pour savoir quel StatisticsLenData prendre en compte dans un StatisticsAllLenData
        /// </summary>
        public enum DataToUseType
        {
            Macu = 0,
            Defects100 = 1,
            Defects100AndMacu = 2,
            Defects100ClassesAndMacu = 3,
            undef = 4
        }
    }
}
