namespace SyraTro.Reel
{
    using SyraTro.Logging;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    #region DataContracts

    /// <summary>
    /// Classe de gestion des statut status passés au constructeur des données statistiques.
    /// </summary>
    [DataContract]
    class UpdatedStatusStatistics : StatusStatistics
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        /// <param name="ty">type de statuses (detection, quality inspection ...)</param>
        /// <param name="statusList">Liste des StatusList</param>
        /// <param name="cutsToUpdate">Liste des cuts à appliquer aux status list</param>
        /// <param name="macuCutList">Liste des cuts à appliquer aux maculature </param>
        /// <param name="laneInfo">position des lanes</param>
        public UpdatedStatusStatistics(InspectionModules ty, List<InspectionStatusInfo> statusList, CutPositions cutsToUpdate, 
            Dictionary<string, MaculatureAreaData> macuCutList, Dictionary<string, LaneDefData> laneInfo)
        {
            // When cuts are given, the statuses and maculature areas are copied before their
            // positions are updated, so the caller's lists are not changed.
            List<InspectionStatusInfo> updStat = null;
            Dictionary<string, MaculatureAreaData> updMacu = null;
            if (cutsToUpdate != null)
            {
                // When cuts are given but the status list is null, updStat stays null and init
                // builds no ranges.
                if (statusList != null)
                {
                    updStat = new List<InspectionStatusInfo>();
                    foreach (InspectionStatusInfo curr in statusList)
                    {
                        InspectionStatusInfo cp = new InspectionStatusInfo(curr);
                        cp.UpdateAbsPositions(cutsToUpdate);
                        updStat.Add(cp);
                    }
                    //On update les maculature aussi
                    if (macuCutList != null)
                    {
                        updMacu = new Dictionary<string, MaculatureAreaData>();
                        foreach (KeyValuePair<string, MaculatureAreaData> kv in macuCutList)
                        {
                            MaculatureAreaData cpmacu = new MaculatureAreaData(kv.Value);
                            cpmacu.UpdateAbsPositions(cutsToUpdate);
                            updMacu.Add(kv.Key, cpmacu);
                        }
                    }
                }
            }
            else
            {
                // With no cuts, the caller's list is used as it is and the maculature areas are
                // passed unchanged.
                updStat = statusList;
            }
            // The updated maculature areas are used if they were built. Otherwise the original
            // ones are used, which includes the case where cuts exist but there is no status list.
            init(ty, updStat, updMacu ?? macuCutList, laneInfo);
        }
    }

    /// <summary>
    /// Classe de résultat de calcul des statistiques des status (Gains, deletions, defaults) pour les parties passées au constructeur.
    /// </summary>
    [DataContract]
    class StatusStatistics
    {
        #region Must-be-serialized attributes

        /// <summary>
        /// Type de statuses (detection, quality inspection ...)
        /// </summary>
        [DataMember]
        private InspectionModules type;

        /// <summary>
        /// Tableau de statuses
        /// </summary>
        [DataMember]
        private List<InspectionStatusInfo> statusProt;

        /// <summary>
        /// Liste des données de calculs statistiques pour tous les status
        /// </summary>
        [DataMember]
        private List<StatusAreaData> statusRanges;

        #endregion Must-be-serialized attributes

        #region Constructors/Destructors

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        /// <param name="ty">type de statuses (detection, quality inspection ...)</param>
        /// <param name="statusList">Liste des StatusList</param>
        /// <param name="macuCutList">Liste des cuts de maculature pour cette partie </param>
        /// <param name="laneInfo">position des lanes</param>
        internal StatusStatistics(InspectionModules ty, List<InspectionStatusInfo> statusList, 
            Dictionary<string, MaculatureAreaData> macuCutList, Dictionary<string, LaneDefData> laneInfo)
        {
            // All setup is in init, so the derived class can run it after it has updated
            // positions.
            init(ty, statusList, macuCutList, laneInfo);
        }

        /// <summary>
        /// Constructeur par défaut pour derivée UpdatedStatusStatistics
        /// </summary>
        protected StatusStatistics()
        {
            
        }

        #endregion Constructors/Destructors

        #region Protected methods

        protected void init(InspectionModules ty, List<InspectionStatusInfo> statusList, Dictionary<string, MaculatureAreaData> macuCutList,
            Dictionary<string, LaneDefData> laneInfo)
        {
            //On fixe le type
            type = ty;
            //et la liste statis
            statusProt = statusList;
            //On init
            statusRanges = null;
            //Si on a des statuts à parcourir
            if (statusProt != null)
            {
                // statusRanges stays null when there is no status list. The length methods then
                // return zero, or an empty result.
                statusRanges = new List<StatusAreaData>();
                //On les parcourt
                foreach (InspectionStatusInfo curr in statusProt)
                {
                    //On récupère les plages de positions avec dessus le nbde defs/good/unknown par lané
                    statusRanges.Add(new StatusAreaData(curr.StatusName, curr.IsActive, curr, laneInfo, macuCutList, 
                        ReelData.PosInFormatMode.InMeters, false));
                }
                //On les trie
                RangeAtFixPosComparer comp = new RangeAtFixPosComparer();
                // Sorted after all ranges are built, so the order does not depend on the order of
                // the input list. GetLengthPerLane relies on this order for its previous-status
                // logic.
                statusRanges.Sort(comp);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Lit le type d'info des status contenu dans l'objet
        /// </summary>
        /// <returns>Le type d'infos des status contenu dans l'objet StatusStatistics</returns>
        public InspectionModules Type()
        {
            return type;
        }

        /// <summary>
        ///  Fonction pour récupérer la liste des StatusAreaData
        /// </summary>
        /// <returns>  List<StatusAreaData></returns>
        public List<StatusAreaData> GetStatusAreaData()
        {
            return statusRanges;
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Cette fonction retourne le longueur totale du rouleau
        /// </summary>
        /// <param name="isUseStats">  true si l'on prend en compte les utils</param>
        /// <returns></returns>
        internal double GetTotalLength(bool isUseStats)
        {
            // Active and inactive lengths are summed over every lane, so lanes that overlap are
            // counted more than once.
            double length = 0;
            Dictionary<string, StatisticsLenData> lenDict = GetLengthPerLane(isUseStats);
            if (lenDict != null)
            {
                foreach (KeyValuePair<string, StatisticsLenData> kv in lenDict)
                {
                    if (kv.Value != null)
                    {
                        length += kv.Value.ActiveLength + kv.Value.InactiveLength;
                    }
                }
            }
            return length;
        }

        /// <summary>
        /// Méthode pour retourner la longueur des status
        /// </summary>
        /// <returns>StatisticsLenData</returns>
        internal StatisticsLenData GetReelLengthByStatus()
        {
            StatisticsLenData retData = new StatisticsLenData();
            double total = 0d;
            double totalOff = 0d;
            if (statusRanges != null)
            {
                //On parcours tous les status du Rouleau
                foreach (StatusAreaData curr in statusRanges)
                {
                    double currLen = curr.Length;
                    if (curr.IsActive)
                    {
                        //on le rajoute dans le total actif
                        total += currLen;
                    }
                    else
                    {
                        //on le rajoute dans le total hors prod
                        totalOff += currLen;
                    }
                }
                // The totals are added even when there is no range, which gives zeros. The result
                // is never null.
                retData.Add(total, totalOff);
            }
            return retData;
        }

        /// <summary>
        /// Cette fonction retourne les longueurs des status par lane
        /// </summary>
        /// <param name="isUsesStat">true si on actual les utilisations sur éléments encore en cours</param>
        /// <returns></returns>
        internal Dictionary<string, StatisticsLenData> GetLengthPerLane(bool isUsesStat)
        {
            Dictionary<string, StatisticsLenData> dict = new Dictionary<string, StatisticsLenData>();
            if (statusRanges != null)
            {
                // In uses mode, NbPrev, the part carried over from the previous status, is counted
                // only after the first status. It goes to active only when both the current status
                // and the previous one are active. Otherwise it goes to inactive.
                if (isUsesStat)
                {
                    //On doit appliquer les utilisations sur les intervalles  pour lesquelles on n'a pas de données complètes
                    bool first = true;
                    bool prevActive = false;
                    foreach(StatusAreaData currStatus in statusRanges)
                    {
                        Dictionary<string, UsesLenData> statusLengths = currStatus.DetermineUsesLengthPerLane();
                        if (statusLengths != null)
                        {
                            foreach (KeyValuePair<string, UsesLenData> kv in statusLengths)
                            {
                                // The use counts are uint, so the sums can wrap with no check
                                // before they are added.
                                uint activeLen = 0;
                                uint inactiveLen = 0;
                                if (currStatus.IsActive)
                                {
                                    activeLen = kv.Value.NbCompleted;
                                    //Si c'est le premier, OK on ajoutera le prev mais si on sort d'une ZM ou d'une prod on ajoutera pas
                                    if (!first)
                                    {
                                        //ok avec la notion de OR on reprend le prev uniquement si on n'a pas sauté de zone en conso ou inconsos
                                        if (prevActive)
                                        {
                                            activeLen += kv.Value.NbPrev;
                                        }
                                        else
                                        {
                                            inactiveLen += kv.Value.NbPrev;
                                        }
                                    }
                                }
                                else
                                {
                                    inactiveLen = kv.Value.NbCompleted;
                                    //Comme avant si c'est pas le premier on rajoute le prev
                                    if (!first)
                                    {
                                        inactiveLen += kv.Value.NbPrev;
                                    }
                                }
                                if (!dict.ContainsKey(kv.Key))
                                {
                                    dict.Add(kv.Key, new StatisticsLenData());
                                }
                                // After the key is added just above, this test is always true.
                                if (dict.ContainsKey(kv.Key))
                                {
                                    dict[kv.Key].Add(activeLen, inactiveLen);
                                }
                            }
                            // first and prevActive move forward only for statuses that returned
                            // lengths, so a status without data does not change what is counted as
                            // previous.
                            first = false;
                            prevActive = currStatus.IsActive;
                        }
                    }
                }
                else
                {
                    //On ajoute pas d'uses on parcourt juste les status pour avoir les longueurs
                    foreach (StatusAreaData currStatus in statusRanges)
                    {
                        Dictionary<string, double> statusLengths = currStatus.DetermineLengthPerLane();
                        if (statusLengths != null)
                        {
                            foreach (KeyValuePair<string, double> kv in statusLengths)
                            {
                                double activeLen = 0;
                                double inactiveLen = 0;
                                if (currStatus.IsActive)
                                {
                                    activeLen = kv.Value;
                                }
                                else
                                {
                                    inactiveLen = kv.Value;
                                }
                                if (!dict.ContainsKey(kv.Key))
                                {
                                    dict.Add(kv.Key, new StatisticsLenData());
                                }
                                if (dict.ContainsKey(kv.Key))
                                {
                                    dict[kv.Key].Add(activeLen, inactiveLen);
                                }
                            }
                        }
                    }
                }
            }
            return dict;
        }

        #endregion Internal methods
    }

    #endregion DataContracts
}
