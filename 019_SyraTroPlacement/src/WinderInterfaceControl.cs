/*
 * Talks to a winder PLC over TwinCAT ADS. The constructor connects and creates one variable handle
 * per PLC symbol, stored in an array indexed by InterfaceHandles. It then refuses a winder that is
 * running or a PLC that is not ready. Public methods read or write single PLC variables through
 * typed helpers that use fixed-size streams. PositioningStatus combines the slowdown event, the
 * final-stop event and the in-positioning flag into a status held in fields between calls. Most
 * movement-related calls act only in PLACER mode. Dispose releases the handles and the client.
 */
using System;
using System.Collections.Generic;
using TwinCAT.Ads;
using SyraTro.Misc;
using SyraTro.Reel;

namespace SyraTro.Placement
{
    public class WinderInterfaceControl
    {
        /// <summary>
        /// Member order must match interfaceKeys followed by paramInterfaceKeys, because each value
        /// is used directly as an index into handles; teachFlag (18) is the first parameter key.
        /// </summary>
        public enum InterfaceHandles
        {
            currentPos,
            runningFlag,
            inPositioningFlag,
            slowdownStatus,
            finalStopStatus,
            labelCounterFailFlag,
            currentVelocity,
            nextPos,
            nextPosFlag,
            isMacu,
            syncPos,
            syncFlag,
            readyFlag,
            labelDist,
            slowDownDist,
            currentToStopPos,
            stackType,
            lanes,
            teachFlag
        }

        /// <summary>
        /// Stop is an alias with the same value as stop; the Status property only ever returns stop
        /// or run.
        /// </summary>
        public enum WinderStatus
        {
            stop, run, undef,
            Stop = stop
        }

        //! PLC parameters (Placement.xml PLCParameters) that PlaceControl reads, by WinderConfigParamIndex
        public enum WinderConfigParamIndex
        {
            /// <summary>
            /// Declaration order sets each name's position in WinderConfigParams, so the enum value
            /// can index that array.
            /// </summary>
            DefectPosAreaConfigAposDivisors,
            ReplayPosAreaConfigRposDivisors,
            ToleranceDist,
            ReelStartOffset,
            WasteStopMinLen,
            FreeCutOffset,
            AreaStopOffset,
            SigleStopOffset,
            NbUsesYStopAMethod
        }

        /// <summary>
        /// Enum.GetNames orders names by value, and the values run 0 to 8 in declaration order, so
        /// WinderConfigParams[(int)ReelStartOffset] is "ReelStartOffset".
        /// </summary>
        public static readonly string[] WinderConfigParams = Enum.GetNames(typeof(WinderConfigParamIndex));


        //! winder mode
        private WinderControlMode mode;

        //! current winder positioning status (ramp up, full speed, slowdown, outofpositioning, in positioning)
        private WinderPositioningStatus posStatus;

        //! current winder positioning status (in positioning, positioning tolerance, no final stop pos)
        private WinderPositioningStatus finalStopStatus;

        //! indicates if winder is still in slowdown
        private bool inSlowdown;

        //! number of cycles that in positioning status persists
        private int nbCurrentlyInPositioningAndStop;

        //! indicates if a transition from in positioning to  slowdown occurs
        private bool outOfPositioningDetected;

        //! ADS Client for PLC communication using twincat
        TcAdsClient adsClient;

        //! flag that indicates acceptance of last decelerate status
        private bool decelerateStatusAccepted;

        //! key that point to the data structure
        string structKey;

        //! key that points to the data used by the interface
        string[] interfaceKeys;

        //! key that points to the data used by the parameter interface
        string[] paramInterfaceKeys;

        //! handles to the data from adsClient
        int[] handles;

        //! data common for interfaces
        SpsConfigData data;

        /// <summary>
        /// Connects, builds the handles, checks the winder, then resets the positioning state.
        /// configVals may be null, but then data stays null and the deceleration get and set
        /// methods throw.
        /// </summary>
        public WinderInterfaceControl(string netId, int port, WinderControlMode opMode, Dictionary<string, ConfigValue> configVals)
        {
            // Together with the leading dot, this prefix is prepended to every interfaceKeys entry
            // when the symbol path is built.
            structKey = "main";

            // Position i here becomes handles[i], so inserting or reordering an entry requires the
            // same change in InterfaceHandles.
            interfaceKeys = new string[] {
                "main.fCurrentPosition",
                "main.bRunning",
                "main.bWinderInPositioningTol",
                "main.i16DecelerateStatus",
                "main.i16CurrentStopStatus",
                "main.bLabelCounterFail",
                "main.fCurrentWinderSpeed",
                "main.fDesiredWinderPosition",
                "main.bWinderPositioningRequest",
                "main.bPosIsPartOfMacu",
                "main.fSyncWinderPosition",
                "main.bSyncWinderPositionRequest",
                "main.bWinderRequestAccepted",
                "main.fDistanceBetweenLabels",
                "main.bToStopPosMode",
                "main.fCurrentToStopPosition",
                "main.i16StackType",
                "main.iDesiredLanes"
            };

            // These symbols get no struct prefix; their handles follow the interfaceKeys handles
            // in the array.
            paramInterfaceKeys = new string[]
            {
                "GVL_HMI.bLiftTeach"
            };

            mode = opMode;
            
            // Any failure in connecting or in the device-info round trip is reported as
            // WinderConnectException, and the original exception is dropped.
            try
            {
                adsClient = new TcAdsClient();
                adsClient.Connect(netId, port);
            
                //read device and version to check for established ADS Connection
                adsClient.ReadDeviceInfo();
            }
            catch
            {
                throw new WinderConnectException("Failed to connect TwinCAT winder unit");
            }

            #region create_interface

            // Checked before any handle is created: with 18 interface keys and 1 parameter key,
            // the enum must have exactly 19 members.
            if (Enum.GetValues(typeof(InterfaceHandles)).Length != interfaceKeys.Length + paramInterfaceKeys.Length)
            {
                throw new PlaceModuleException("Incorrect handle numbers");
            }

            handles = new int[interfaceKeys.Length + paramInterfaceKeys.Length];

            for (int i = 0; i < interfaceKeys.Length; i++)
            {
                // For example, the first key becomes "." + "main" + "." + "main.fCurrentPosition".
                handles[i] = adsClient.CreateVariableHandle("." + structKey + "." + interfaceKeys[i]);
            }

            for (int i = 0; i < paramInterfaceKeys.Length; i++)
            {
                handles[interfaceKeys.Length + i] = adsClient.CreateVariableHandle("." + paramInterfaceKeys[i]);
            }
            #endregion

            // This needs the runningFlag handle, so it must come after handle creation.
            if (IsRunning())
            {
                throw new PlaceModuleException("winder does not respond as expected. please set the winder in standstill before you try to use it.");
            }

            if (configVals != null)
            {
                // SpsConfigData receives the client so it can use the same connection.
                data = new SpsConfigData(mode, configVals, adsClient);
            }

            #region check_plc
            // Reads readyFlag; construction fails unless it is true.
            if (!PLCReady())
            {
                throw new PlaceModuleException("PLC not in \"ready\" state, please restart PLC");
            }
            #endregion

            // The initial state means: no unacknowledged deceleration event, not in slowdown, no
            // pending final-stop event, and zero in-positioning cycles.
            decelerateStatusAccepted = true;
            posStatus = WinderPositioningStatus.outOfPositioning;
            inSlowdown = false;
            finalStopStatus = WinderPositioningStatus.inPositioningWindow;
            nbCurrentlyInPositioningAndStop = 0;
            outOfPositioningDetected = false;
        }

        public WinderControlMode Mode
        {
            get { return mode; }
        }
        
        /*! 
         * \brief Reads the label counter
         * 
         * This method reads the flag from PLC and returns 
         * the state of the reading flags.
         * 
         * \return if counter fails, true, otherwise false.
         */
        public bool LabelCounterFail()
        {
            return ReadLabelCounterFailFlag();
        }

        /*! 
         * \brief Reads the winder positioning status
         * 
         * This method read a few flags from PLC and return 
         * the status of the winder positioning.
         * 
         * \return the winder positioning status.
         */
        public WinderPositioningStatus PositioningStatus()
        {
            //read status flags from winder
            SlowdownSet();
            // The slowdown flag is latched across calls. When it drops, a slowdown status falls
            // back to fullSpeed; other statuses are left unchanged.
            if (inSlowdown)
            {
                posStatus = WinderPositioningStatus.slowdown;
            }
            else if (posStatus == WinderPositioningStatus.slowdown)
            {
                posStatus = WinderPositioningStatus.fullSpeed;
            }

            // Only a PLC value of 1 leaves finalStopStatus different from inPositioningWindow.
            // That one-shot event overrides posStatus, is cleared at once and also ends the
            // latched slowdown.
            FinalStopSet();
            if (finalStopStatus != WinderPositioningStatus.inPositioningWindow)
            {
                posStatus = finalStopStatus;
                finalStopStatus = WinderPositioningStatus.inPositioningWindow;
                inSlowdown = false;
            }

            // Always false outside PLACER mode, so in those modes any status other than fullSpeed,
            // rampUp or slowdown ends up as outOfPositioning.
            bool inPositioning = IsInPositioning();
            if (inPositioning)
            {
                if (posStatus == WinderPositioningStatus.fullSpeed || posStatus == WinderPositioningStatus.slowdown)
                {
                    posStatus = WinderPositioningStatus.inPositioningWindow;
                }
                else if (posStatus == WinderPositioningStatus.inPositioningWindow || posStatus == WinderPositioningStatus.inPositioningStop || posStatus == WinderPositioningStatus.noFinalStopPosAvailable)
                {
                    // Example: fullSpeed plus the in-positioning flag gives inPositioningWindow.
                    // Each later call with the flag still set adds 1 to the counter, from 0 up to
                    // 11. The 12th such call finds 11 > 10, returns outOfPositioning and resets
                    // the counter. The counter is reset only here, so a count left from an earlier
                    // phase carries over.
                    if (outOfPositioningDetected || nbCurrentlyInPositioningAndStop > 10)
                    {
                        nbCurrentlyInPositioningAndStop = 0;
                        posStatus = WinderPositioningStatus.outOfPositioning;
                    }
                    else
                    {
                        nbCurrentlyInPositioningAndStop++;
                    }
                }
                outOfPositioningDetected = false;
            }
            else
            {
                // A noFinalStopPosAvailable set above is therefore returned only while the
                // in-positioning flag is set. outOfPositioning can only move on once a slowdown
                // event produces slowdown or fullSpeed.
                if (posStatus != WinderPositioningStatus.fullSpeed && posStatus != WinderPositioningStatus.rampUp && posStatus != WinderPositioningStatus.slowdown)
                {
                    posStatus = WinderPositioningStatus.outOfPositioning;
                }
                outOfPositioningDetected = false;
            }
            return posStatus;
        }

        /// <summary>
        /// Each read performs a fresh PLC read of runningFlag.
        /// </summary>
        public WinderStatus Status
        {
            get
            {
                WinderStatus status = WinderStatus.undef;
                if (IsRunning())
                {
                    status = WinderStatus.run;
                }
                else
                {
                    status = WinderStatus.stop;
                }
                return status;
            }
        }
        /*! 
         * \brief Checks availability of TwinCAT
         * 
         * This method checks the TwinCAT motion module availability.
         * 
         * \return false if motion module connection fails, otherwise true.
         */
        public static bool IsTwinCATAvailable(string netId, int port)
        {
            bool avail = false;
            try
            {
                // Available means that both Connect and ReadDeviceInfo complete without an
                // exception; any exception yields false.
                TcAdsClient emptyClient = new TcAdsClient();
                emptyClient.Connect(netId, port);
                emptyClient.ReadDeviceInfo();

                if (emptyClient != null)
                {
                    avail = true;
                    emptyClient = null;
                }
                else
                {
                    avail = false;
                }
            }
            catch
            {
                avail = false;
            }
            return avail;
        }

        /// <summary>
        /// Returns values held by SpsConfigData and throws if the instance was built without
        /// configVals.
        /// </summary>
        internal void GetValuesToControlFullToSlow(out double decc, out string deccUnit, out uint maxVel, out string maxVelUnit, out string timeUnit)
        {
            if (data != null)
            {
                data.GetValuesToControlFullToSlow(out decc, out deccUnit, out maxVel, out maxVelUnit, out timeUnit);
            }
            else
            {
                throw new PlaceModuleException("is not initialized");
            }
        }

        /// <summary>
        /// The new value goes to SpsConfigData together with the client; this throws
        /// PlaceModuleException when data is null.
        /// </summary>
        public void SetDeccFullToSlow(double decc)
        {
            if (data != null)
            {
                data.SetDeccFullToSlow(adsClient, decc);
            }
            else
            {
                throw new PlaceModuleException("is not initialized");
            }
        }

        public void GetValuesToControlSlowToStop(out double decc, out string deccUnit, out uint slowVel, out string slowVelUnit, out string timeUnit)
        {
            if (data != null)
            {
                data.GetValuesToControlSlowToStop(out decc, out deccUnit, out slowVel, out slowVelUnit, out timeUnit);
            }
            else
            {
                throw new PlaceModuleException("is not initialized");
            }
        }

        public void SetDeccSlowToStop(double decc)
        {
            if (data != null)
            {
                data.SetDeccSlowToStop(adsClient, decc);
            }
            else
            {
                throw new PlaceModuleException("is not initialized");
            }
        }

        /// <summary>
        /// Every handle is deleted before the client is disposed. No read or write may follow,
        /// since all of them use adsClient.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < handles.Length; i++)
            {
                adsClient.DeleteVariableHandle(handles[i]);
            }
            adsClient.Dispose();
        }

        /// <summary>
        /// Writes the GVL_HMI symbol, which is the only handle created without the struct prefix.
        /// </summary>
        public void Teach(bool teachFlagVal)
        {
            WriteBooleanToSps(teachFlagVal, handles[(int)InterfaceHandles.teachFlag]);
        }

        public void SetLabelDist(double labelToLabelDist)
        {
            WriteDoubleToSps(labelToLabelDist,handles[(int)InterfaceHandles.labelDist]);
        }

        public double GetLabelDist()
        {
            return ReadDoubleFromSps(handles[(int)InterfaceHandles.labelDist]);
        }

        /// <summary>
        /// Outside PLACER mode the value is silently ignored.
        /// </summary>
        public void SetSlowdownDist(uint slowDownDist)
        {
            if (mode == WinderControlMode.PLACER)
            {
                WriteUIntToSps(slowDownDist, handles[(int)InterfaceHandles.slowDownDist]);
            }
        }
        /// <summary>
        /// The value is read as a 4-byte signed integer.
        /// </summary>
        public int CurrentPos()
        {
            return ReadIntFromSps(handles[(int)InterfaceHandles.currentPos]);
        }

        public int CurrentToStopPos()
        {
            return ReadIntFromSps(handles[(int)InterfaceHandles.currentToStopPos]);
        }

        public bool IsRunning()
        {
            return ReadBooleanFromSps(handles[(int)InterfaceHandles.runningFlag]);
        }

        /// <summary>
        /// Acknowledges the latest deceleration event, so SlowdownSet returns true again until the
        /// PLC posts a new non-zero status.
        /// </summary>
        public void DecStatusDone()
        {
            decelerateStatusAccepted = true;
        }

        /// <summary>
        /// Returns false while a deceleration event is unacknowledged. A positive PLC value enters
        /// slowdown and a negative one leaves it; either marks the event as unacknowledged until
        /// DecStatusDone is called. PositioningStatus also calls this and discards the result, but
        /// the flag still persists.
        /// </summary>
        public bool SlowdownSet()
        {
            if (mode == WinderControlMode.PLACER)
            {
                short val = ReadShortIntFromSps(handles[(int)InterfaceHandles.slowdownStatus]);
                if (val != 0)
                {
                    if (val > 0)
                    {
                        inSlowdown = true;
                        decelerateStatusAccepted = false;
                    }
                    else
                    {
                        inSlowdown = false ;
                        decelerateStatusAccepted = false;
                    }
                    // Writing 0 back consumes the event, so each non-zero value the PLC posts is
                    // processed once.
                    WriteShortIntToSps(0,handles[(int)InterfaceHandles.slowdownStatus]);
                }
            }
            return decelerateStatusAccepted;
        }

        /// <summary>
        /// Outside PLACER mode the PLC is not read and false is returned.
        /// </summary>
        private bool IsInPositioning()
        {
            if (mode == WinderControlMode.PLACER)
            {
                
                bool retval = ReadBooleanFromSps(handles[(int)InterfaceHandles.inPositioningFlag]);
                return retval;
            }
            return false;
        }

        private void FinalStopSet()
        {
            if (mode == WinderControlMode.PLACER)
            {
                short val = ReadShortIntFromSps(handles[(int)InterfaceHandles.finalStopStatus]);
                // The value is consumed like the slowdown status. -1 and any value other than 1
                // leave inPositioningWindow, which means no pending final-stop event.
                if (val != 0)
                {
                    switch (val)
                    {
                        case -1:
                            finalStopStatus = WinderPositioningStatus.inPositioningWindow; 
                            break;
                        case 0:
                            finalStopStatus = WinderPositioningStatus.inPositioningStop;
                            break;
                        case 1:
                            finalStopStatus = WinderPositioningStatus.noFinalStopPosAvailable;
                            break;
                        default:
                            finalStopStatus = WinderPositioningStatus.inPositioningWindow;
                            break;
                    }
                    WriteShortIntToSps(0, handles[(int)InterfaceHandles.finalStopStatus]);
                }
            }
        }

        private bool ReadLabelCounterFailFlag()
        {
            bool retval = ReadBooleanFromSps(handles[(int)InterfaceHandles.labelCounterFailFlag]);
            return retval;
        }

        public uint CurrentVelocity()
        {
            return ReadUIntFromSps(handles[(int)InterfaceHandles.currentVelocity]);
        }

        /// <summary>
        /// In PLACER mode, the target and its attributes are written first and the request flag is
        /// set last, so the PLC sees complete data when the request appears. The result is the
        /// readyFlag read after one DoEvents pass. In other modes nothing is written and true is
        /// returned.
        /// </summary>
        public bool NextPos(int nextPos, bool[] affectedLanes, PlaceOnStackType stackType, bool isMacu)
        {
            if (mode == WinderControlMode.PLACER)
            {
                WriteIntToSps(nextPos, handles[(int)InterfaceHandles.nextPos]);
                WriteBooleanToSps(isMacu, handles[(int)InterfaceHandles.isMacu]);
                WriteByteToSps(codingStackType(stackType), handles[(int)InterfaceHandles.stackType]);
                WriteByteToSps(codingAffectedLanes(affectedLanes), handles[(int)InterfaceHandles.lanes]);
                WriteBooleanToSps(true, handles[(int)InterfaceHandles.nextPosFlag]);
                DoEventsMimic.DoEvents();
                return (ReadBooleanFromSps(handles[(int)InterfaceHandles.readyFlag]) == true);
            }
            return true;
        }

        /// <summary>
        /// Lane i sets bit i. Example: {true, false, true} gives 0x01 ^ 0x04 = 0x05. Each bit is
        /// touched at most once, so XOR acts as OR here. A null array gives 0. An array longer than
        /// 8 throws on lane[8].
        /// </summary>
        public byte codingAffectedLanes(bool[] affectedLanes)
        {
            byte lanes = 0;
            byte[] lane = new byte[] { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
            if(affectedLanes != null)
            {
                for (int i = 0; i < affectedLanes.Length; i++)
                {
                    if (affectedLanes[i] == true)
                    {
                        lanes = (byte)(lane[i] ^ lanes);
                    }
                }
            }

            return lanes;
        }

        /// <summary>
        /// The codes are Main 0, Auxiliary 1, and 2 for any other value.
        /// </summary>
        public byte codingStackType(PlaceOnStackType stackType)
        {
            byte stackTypeCoded;
            if(stackType == PlaceOnStackType.Main)
            {
                stackTypeCoded = 0x00;
            }
            else if(stackType == PlaceOnStackType.Auxiliary)
            {
                stackTypeCoded = 0x01;
            }
            else
            {
                stackTypeCoded = 0x02;
            }

            return stackTypeCoded;
        }

        /// <summary>
        /// Returns the request flag as read back from the PLC; outside PLACER mode it returns true
        /// without a read.
        /// </summary>
        public bool NextPosAccepted()
        {
            if (mode == WinderControlMode.PLACER)
            {

                return ReadBooleanFromSps(handles[(int)InterfaceHandles.nextPosFlag]) == true;
            }
            return true;
        }

        /// <summary>
        /// This runs in every mode. It writes the position, sets the request flag and then polls
        /// until the PLC clears the flag, yielding through DoEvents between reads. The limit counts
        /// loop iterations, not time.
        /// </summary>
        public bool SyncPos(int syncPos)
        {
            WriteIntToSps(syncPos, handles[(int)InterfaceHandles.syncPos]);
            WriteBooleanToSps(true, handles[(int)InterfaceHandles.syncFlag]);
            int counter = 0;
            // Post-increment plus short-circuit: if the flag is already clear, counter stays 0 and
            // the result is true. If it never clears, 1500 DoEvents passes run, the failing test
            // leaves counter at 1501 and the result is false. If it clears right after the 1500th
            // pass, counter is 1500 and the result is also false.
            while (ReadBooleanFromSps(handles[(int)InterfaceHandles.syncFlag]) && counter++ < 1500)
            {
                DoEventsMimic.DoEvents();
            }
            return ( counter < 1500 );
        }

        private bool PLCReady()
        {
           return ReadBooleanFromSps(handles[(int)InterfaceHandles.readyFlag]);
        }

        // extra reader and writers to handle the different variables that are used
        private bool ReadBooleanFromSps(int handle)
        {
            // Each reader sizes its stream to the PLC variable (2 bytes for bool and 16-bit, 4 for
            // 32-bit, 8 for double) and decodes from the start after adsClient.Read fills it.
            var stream = new AdsStream(2);
            var reader = new AdsBinaryReader(stream);

            adsClient.Read(handle, stream);
            return reader.ReadBoolean();
        }
        private uint ReadUIntFromSps(int handle)
        {
            var stream = new AdsStream(4);
            var reader = new AdsBinaryReader(stream);

            adsClient.Read(handle, stream);
            return reader.ReadUInt32();
        }

        private int ReadIntFromSps(int handle)
        {
            var stream = new AdsStream(4);
            var reader = new AdsBinaryReader(stream);

            adsClient.Read(handle, stream);
            return reader.ReadInt32();
        }

        private short ReadShortIntFromSps(int handle)
        {
            var stream = new AdsStream(2);
            var reader = new AdsBinaryReader(stream);

            adsClient.Read(handle, stream);
            return reader.ReadInt16();
        }

        private double ReadDoubleFromSps(int handle)
        {
            var stream = new AdsStream(8);
            var reader = new AdsBinaryReader(stream);

            adsClient.Read(handle, stream);
            return reader.ReadDouble();
        }

        /// <summary>
        /// Each writer encodes one value into a stream sized like its reader counterpart; a byte
        /// uses 1. The stream is sent to the variable behind the handle in one ADS write.
        /// </summary>
        private void WriteBooleanToSps(bool flag, int handle)
        {
            var stream = new AdsStream(2);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(flag);
            adsClient.Write(handle, stream);
        }

        private void WriteByteToSps(byte value, int handle)
        {
            var stream = new AdsStream(1);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(value);
            adsClient.Write(handle, stream);
        }

        private void WriteUIntToSps(uint value, int handle)
        {
            var stream = new AdsStream(4);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(value);
            adsClient.Write(handle, stream);
        }

        private void WriteIntToSps(int value, int handle)
        {
            var stream = new AdsStream(4);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(value);
            adsClient.Write(handle, stream);
        }

        private void WriteShortIntToSps(short value, int handle)
        {
            var stream = new AdsStream(2);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(value);
            adsClient.Write(handle, stream);
        }

        private void WriteDoubleToSps(double value, int handle)
        {
            var stream = new AdsStream(8);
            var binWriter = new AdsBinaryWriter(stream);
            binWriter.Write(value);
            adsClient.Write(handle, stream);
        }
    }
}
