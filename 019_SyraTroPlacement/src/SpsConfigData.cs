/*
 * Pushes configuration values to a TwinCAT PLC over ADS and waits for the PLC to confirm them. For
 * each parameter group (encoder, winder, periphery), a control object takes its values from the
 * config dictionary and writes them to MAIN.<struct>.<element>. Then true is written to that
 * struct's _bStrobe flag. TestInit polls the _bComplete flags of all three structs until they are
 * set or the limit is reached, then reads the _bError flags. The deceleration setters repeat the
 * write, strobe and poll sequence for the winder group only.
 */
using SyraTro.Misc;
using SyraTro.Reel;
using System;
using System.Collections.Generic;
using TwinCAT.Ads;

namespace SyraTro.Placement
{
    public class SpsConfigData
    {
        private EncoderParameterControl encoderControl;
        private WinderParameterControl winderControl;
        private PeripheryParameterControl peripheryControl;

        /// <summary>
        /// Each key names a PLC struct under MAIN and is also the prefix of its _bStrobe,
        /// _bComplete and _bError flags. The encoder key must match the structKey set in
        /// EncoderParameterControl.
        /// </summary>
        private string setEncKey = "SetEncoderParam";
        private string setWinderKey = "SetWinderParam";
        private string setPeriKey = "SetPeripheryParam";

        /// <summary>
        /// Each group is written before its strobe is set, and TestInit runs once after all three
        /// strobes. A missing or unparsable config key, an ADS failure, a timeout or a set error
        /// flag all throw out of the constructor.
        /// </summary>
        public SpsConfigData(WinderControlMode opMode, Dictionary<string, ConfigValue> allParameter, TcAdsClient adsClient)
        {
            encoderControl = new EncoderParameterControl(allParameter);
            encoderControl.SetParameter(adsClient);
            startInit(adsClient, setEncKey);

            winderControl = new WinderParameterControl(allParameter);
            winderControl.SetParameter(adsClient); 
            startInit(adsClient, setWinderKey);

            peripheryControl = new PeripheryParameterControl(allParameter);
            peripheryControl.SetParameter(adsClient);
            startInit(adsClient, setPeriKey);

            TestInit(adsClient);
        }

        /// <summary>
        /// Gives an empty string rather than null when there is no winder control.
        /// </summary>
        internal string ConstVelUnit
        {
            get
            {
                if (winderControl != null)
                {
                    return winderControl.ConstVelUnit;
                }

                return "";
            }
        }

        /// <summary>
        /// Throws instead of returning defaults, because every out parameter must be assigned
        /// before a normal return.
        /// </summary>
        internal void GetValuesToControlFullToSlow(out double decc, out string deccUnit, out uint maxVel, out string maxVelUnit, out string timeUnit)
        {
            if (winderControl != null)
            {
                winderControl.GetValuesToControlDeccFullToSlow(out decc, out deccUnit, out maxVel, out maxVelUnit, out timeUnit);
                return;
            }

            throw new PlaceModuleException("Winder control is null.");
        }

        /// <summary>
        /// Writes the new value, then strobes the winder struct only. TestInit still checks the
        /// complete and error flags of all three groups, not just the winder one.
        /// </summary>
        public void SetDeccFullToSlow(TcAdsClient adsClient, double decc)
        {
            if (winderControl != null)
            {
                winderControl.SetDeccFullToSlowParam(adsClient, decc);

                startInit(adsClient, setWinderKey);

                TestInit(adsClient);
                return;
            }

            throw new PlaceModuleException("Winder control is null.");
        }

        /// <summary>
        /// Mirrors GetValuesToControlFullToSlow, but returns the slow velocity and the slow-to-stop
        /// deceleration.
        /// </summary>
        public void GetValuesToControlSlowToStop(out double decc, out string deccUnit, out uint slowVel, out string slowVelUnit, out string timeUnit)
        {
            if (winderControl != null)
            {
                winderControl.GetValuesToControlDeccSlowToStop(out decc, out deccUnit, out slowVel, out slowVelUnit, out timeUnit);
                return;
            }

            throw new PlaceModuleException("Winder control is null.");
        }

        /// <summary>
        /// Uses the same write, strobe and poll sequence as SetDeccFullToSlow, with the
        /// slow-to-stop parameter.
        /// </summary>
        public void SetDeccSlowToStop(TcAdsClient adsClient, double decc)
        {
            if (winderControl != null)
            {
                winderControl.SetDeccSlowToStopParam(adsClient, decc);

                startInit(adsClient, setWinderKey);

                TestInit(adsClient);
                return;
            }

            throw new PlaceModuleException("Winder control is null.");
        }


        /// <summary>
        /// nDelay grows by 200 on each pass, so the loop runs at most 50 passes. It counts passes
        /// rather than measuring time; the real elapsed time depends on DoEvents and the ADS reads.
        /// For example, if completion is seen on the third pass, nDelay is 600 and the loop exits
        /// without throwing.
        /// </summary>
        private void TestInit(TcAdsClient adsClient)
        {
            var nDelay = 0;
            var nLimit = 10000;
            do
            {
                DoEventsMimic.DoEvents();
                nDelay += 200;
                if (InitComplete(adsClient))
                {
                    break;
                }
            } while (nDelay < nLimit);
            if (nDelay >= nLimit)
            {
                throw new PlaceModuleException("TimeOut waiting for SPS init complete: " + nDelay + " ms.");
            }

            // Error flags are read only after completion is seen, so the PLC has finished
            // validating before they are checked.
            if (InitFailed(adsClient))
            {
                throw new PlaceModuleException("SPS parameter invalid or missing.");
            }
        }


        /// <summary>
        /// Short-circuits: the winder flag is read only if the encoder reports complete, and the
        /// periphery flag only after both.
        /// </summary>
        private bool InitComplete(TcAdsClient adsClient)
        {
            if (testInitComplete(adsClient, setEncKey))
            {
                if (testInitComplete(adsClient, setWinderKey))
                {
                    return testInitComplete(adsClient, setPeriKey);
                }
            }

            return false;
        }

        /// <summary>
        /// Reads all three flags without short-circuiting, so every group's flag is queried before
        /// the results are combined.
        /// </summary>
        private bool InitFailed(TcAdsClient adsClient)
        {
            var b1 = testInitFailed(adsClient, setEncKey);
            var b2 = testInitFailed(adsClient, setWinderKey);
            var b3 = testInitFailed(adsClient, setPeriKey);
            return b1 || b2 || b3;
        }

        /// <summary>
        /// Every flag access creates a symbolic handle from the name and releases it right after
        /// the transfer. The stream holds exactly one bool.
        /// </summary>
        private void startInit(TcAdsClient adsClient, string setKey)
        {
            AdsStream stream = new AdsStream(sizeof(Boolean));
            AdsBinaryWriter writer = new AdsBinaryWriter(stream);

            int handle = adsClient.CreateVariableHandle(@"MAIN." + setKey + "._bStrobe");

            writer.Write(true);
            adsClient.Write(handle, stream);
            adsClient.DeleteVariableHandle(handle);
        }

        /// <summary>
        /// Returns the PLC's _bComplete value for the given struct.
        /// </summary>
        private bool testInitComplete(TcAdsClient adsClient, string setKey)
        {
            AdsStream stream = new AdsStream(sizeof (Boolean));
            AdsBinaryReader reader = new AdsBinaryReader(stream);

            int handle = adsClient.CreateVariableHandle(@"MAIN." + setKey + "._bComplete");

            adsClient.Read(handle, stream);
            adsClient.DeleteVariableHandle(handle);
            return reader.ReadBoolean();
        }

        private bool testInitFailed(TcAdsClient adsClient, string setKey)
        {
            AdsStream stream = new AdsStream(sizeof(Boolean));
            AdsBinaryReader reader = new AdsBinaryReader(stream);

            int handle = adsClient.CreateVariableHandle(@"MAIN." + setKey + "._bError");

            adsClient.Read(handle, stream);
            adsClient.DeleteVariableHandle(handle);
            return reader.ReadBoolean();
        }
    }

    /// <summary>
    /// stellt die Parameter für den Botton Encoder.
    /// </summary>
    public class EncoderParameterControl
    {
        /// <summary>
        /// Holds one value per entry in elementKeys, at the same index.
        /// </summary>
        private bool[] values;

        private string structKey;
        private string[] elementKeys;

        /// <summary>
        /// Each key's ValString is parsed with bool.TryParse, which accepts true or false in any
        /// letter case. A missing key and unparsable text both throw the same message.
        /// </summary>
        public EncoderParameterControl(Dictionary<string, ConfigValue> allParameter)
        {
            structKey = @"SetEncoderParam";

            elementKeys = new string[]
            {
                "Winder_EncoderInverted",
                "Recoiler_EncoderInverted"
            };

            int nLength = elementKeys.Length;
            values = new bool[nLength];

            ConfigValue confVal;
            string key;

            for (int index = 0; index < nLength; index++)
            {
                key = elementKeys[index];
                if (allParameter.TryGetValue(key, out confVal))
                {
                    if (bool.TryParse(confVal.ValString, out values[index]))
                    {
                        continue;
                    }
                }

                throw new PlaceModuleException("Init error: cannot find parameter <" + key + "> in config list.");
            }
        }

        /// <summary>
        /// Writes each element through its own handle, named MAIN.SetEncoderParam.&lt;element&gt;.
        /// Returns true whenever no exception occurs.
        /// </summary>
        public bool SetParameter(TcAdsClient adsClient)
        {
            AdsStream stream;
            AdsBinaryWriter writer;
            int variableHandle;

            for (int index = 0; index < values.Length; index++)
            {

                // A new stream is made per element, so each write sends a single bool.
                stream = new AdsStream(sizeof(Boolean));
                writer = new AdsBinaryWriter(stream);

                /* Variablen-Handle erzeugen */

                variableHandle = adsClient.CreateVariableHandle(@"MAIN." + structKey + "." + elementKeys[index]);

                /* Variablenwert in den AdsStream schreiben. Implizit kopiert */

                writer.Write(values[index]);

                /* Variablenwert an SPS schicken */

                adsClient.Write(variableHandle, stream);

                /* Variablen-Handle wieder freigeben */

                adsClient.DeleteVariableHandle(variableHandle);
            }

            return true;
        }

    }
}
