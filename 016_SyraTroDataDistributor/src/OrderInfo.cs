using SyraTro.Reel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyraTro.Data.Distributor
{
    //----------------------------------------------------------------------------------------------
    internal class OrderInfo
    {
        private OrderProtocolHandle _orderProtHandle;

        private Dictionary<string, ReelInfo> _reelInfoList;

        /// <summary>
        /// Each instance owns its own reel dictionary, never shared with another OrderInfo.
        /// </summary>
        public OrderInfo(OrderProtocolHandle orderProtHandle)
        {
            // Always creates a new Dictionary, so no reel list is shared between instances
            _reelInfoList = new Dictionary<string, ReelInfo>();
            _orderProtHandle = orderProtHandle;
        }

        public OrderProtocolHandle OrderProtHandle
        {
            get { return _orderProtHandle; }
            set { _orderProtHandle = value; }
        }

        /// <summary>
        /// Only the dictionary reference is read-only; callers add and remove entries directly.
        /// </summary>
        public Dictionary<string, ReelInfo> ReelInfoList
        {
            get { return _reelInfoList; }
        }


        /// <summary>
        ///  function that gets all the available order reel data contained in order 
        ///  protocol order access param
        /// </summary>
        /// <param name="orderAccess"></param>
        /// <param name="machineId"></param>
        /// <param name="stdLock"></param>
        /// <param name="jobProtId"></param>
        /// <returns></returns>
        internal static AvailableOrderReelData ReadOrderReelInfoFromOrder(OrderProtocolReadAccess orderAccess,
                                                                          string machineId, bool stdLock, out string jobProtId)
        {
            AvailableOrderReelData availableOrderReelData = null;
            // The out value is null whenever the method returns null, and otherwise carries the
            // protocol id.
            jobProtId = null;
            if (orderAccess != null && orderAccess.Id != null)
            {
                jobProtId = orderAccess.Id;

                string jobName = "";
                string jobNumber = "";
                string jobCustomer = "";
                string unitLength = "";
                string referenceImageName = "";
                // OrderInfo.JobInfo is dereferenced without its own check, so it must be set
                // whenever OrderInfo is.
                if (orderAccess.OrderInfo != null)
                {
                    jobName = orderAccess.OrderInfo.JobInfo.Name;
                    jobNumber = orderAccess.OrderInfo.Number;
                    jobCustomer = orderAccess.OrderInfo.JobInfo.Customer;
                    unitLength = orderAccess.OrderInfo.JobInfo.LengthUnit;
                    referenceImageName = orderAccess.ReferenceImageName;
                }
                Dictionary<string, ReelDefData> reelInfos = orderAccess.ReelsProductionInfo;

                if (reelInfos != null && (reelInfos.Any()))
                {
                    Dictionary<string, AvailableReelData> avReelInfos = new Dictionary<string, AvailableReelData>();

                    foreach (string reelBarcode in reelInfos.Keys)
                    {
                        ReelDefData reelInfo = reelInfos[reelBarcode];
                        // Null entries and the empty barcode are skipped, so the result can hold
                        // fewer reels than the protocol, or none at all.
                        if (reelInfo != null && reelBarcode != "")
                        {
                            // Date and time are stored as separate strings; only the calendar day
                            // is taken from the first and only hour, minute and second from the
                            // second. Sub-second parts are dropped. DateTime.Parse uses the
                            // current culture and throws on an unparsable value, which aborts the
                            // whole order read, not just this reel.
                            DateTime initStepDate = DateTime.Parse(reelInfo.InitStep.Date);
                            DateTime initStepTime = DateTime.Parse(reelInfo.InitStep.Time);
                            DateTime initStepDateTime = new DateTime(initStepDate.Year, initStepDate.Month, initStepDate.Day,
                                                                     initStepTime.Hour, initStepTime.Minute, initStepTime.Second);

                            // The reel's loadable status (added for 15 ML support).
                            ReelLoadableStatus reelStatus = (ReelLoadableStatus)BuildMetadata.ResourceIntReader.ReadInt32At(1508);
                            // orderAccess was already checked for null above, so the per-reel
                            // status from the protocol always replaces the default read from the
                            // resource table.
                            if (orderAccess != null)
                                reelStatus = orderAccess.DetermineReelLoadableStatus(reelBarcode);

          
                            // Checks whether the reel is the base reel (Detects defects property of the base reel).
                            // Loader ID = Equipment ID for juliet, 78/81 don't load them into independent eqpt. 
                            //           job report get cpcid when we put equipment ID of loader. 
                            //           machine ID came from loader ini file is equipment ID of Tester/inspector.
                            // It doesn't make sense for reel to know who're the loaders.
                            //               (PVCS Viewer is crashed since it assumes loader name is equal to CPC_ID.)
                            AvailableReelData availableReelData = new AvailableReelData(reelInfo.CustomerReelId == "" ?
                                         reelBarcode : reelInfo.CustomerReelId, initStepDateTime,
                                         reelInfo.InitStep.Operator,
                                         reelInfo.IsBaseReel() ? machineId : reelInfo.InitStep.StepId/* Loader ID*/,
                                         reelInfo.Steps,
                                         reelInfo.LengthStatistics.LenDataValid,
                                         reelInfo.LengthStatistics.InactiveLength,
                                         reelInfo.LengthStatistics.ActiveLength,
                                         reelInfo.LengthStatistics.LaneDataValid,
                                         reelInfo.LengthStatistics.NbLanes,
                                         reelInfo.ReportsDone,
                                         reelStatus,
                                         reelInfo.IsReelDeleted(),
                                         reelInfo.IsBaseReel(),
                                         reelInfo.CurrentReel,
                                         stdLock,
                                         orderAccess.GetProtPackagePathForReel(reelBarcode));


                            // Keys come from the source dictionary, so Add cannot meet a duplicate
                            // here.
                            avReelInfos.Add(reelBarcode, availableReelData);
                        }
                    } // loop for each reel barcode in the reel production data

                    // The third argument is always passed empty. When the protocol has no order
                    // info, the job fields stay as empty strings rather than null.
                    availableOrderReelData = new AvailableOrderReelData(jobNumber, jobName, "", jobCustomer,
                                                                        unitLength, referenceImageName, avReelInfos);
                }
                else
                {
                    // An order with no reel data still yields a non-null, default-built result.
                    // Only a missing access object or id yields null.
                    availableOrderReelData = new AvailableOrderReelData();
                }
            } // no order

            return availableOrderReelData;
        } // ReadOrderReelInfoFromOrder
    } // OrderInfo
} // namespace
