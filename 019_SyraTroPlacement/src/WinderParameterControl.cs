/*
 * Loads the winder's distance, velocity, delay and deceleration settings from a configuration
 * dictionary, then writes them to PLC variables over TwinCAT ADS. The constructor fills value
 * arrays that share index positions with their key arrays, and throws PlaceModuleException on the
 * first entry that is missing, does not parse or has the wrong unit. SetParameter writes every
 * value to its PLC symbol through a short-lived variable handle. The two deceleration setters
 * replace one cached value and then rerun SetParameter, while the two getters hand out a
 * deceleration, a velocity and their fixed unit strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraTro.Misc;
using SyraTro.Reel;
using TwinCAT.Ads;
using SyraTro.Logging;

namespace SyraTro.Placement
{
    /// <summary>
    /// The key at index i of each key array is both the configuration lookup key and the PLC symbol
    /// that receives value i of the matching value array.
    /// </summary>
    public class WinderParameterControl
    {
        string structKey;

        // paths to parameters FROM structure
        string[] intDistElementKeys;
        string[] uintVelElementKeys;
        string[] uintDelayElementKeys;
        string uintMaxVelElementKey;
        string[] doubleDeccElementKeys;

        // units for decc, vel and timeFromVelDiv
        const string constDeccUnit = "(m/min)/s";    // only here and in SPS plc value => if changed add consistency here too
        /// <summary>
        /// Lets other classes in the assembly read the velocity unit that every velocity parameter
        /// must carry.
        /// </summary>
        internal string ConstVelUnit => constVelUnit;
        const string constVelUnit = "m/min";                // only here and in SPS plc value => if changed add consistency here too
        const string constTimeUnitFromVelDivDecc = "s";     // only here and in SPS plc value => if changed add consistency here too
        const string constDelayTimeUnit = "ms";             // only here and in SPS plc value => if changed add consistency here too

        const string constDistUnit = "mm";  // only here and in SPS plc value => if changed add consistency here too

        // values for parameters FROM structure
        int[] distValues;
        uint[] velValues;
        uint[] delayValues;
        /// <summary>
        /// Parsed and unit-checked like the other velocities, but read back only by
        /// GetValuesToControlDeccFullToSlow.
        /// </summary>
        uint maxVelocity;
        double[] deccValues;

        /// <summary>
        /// Each ConfigValue supplies ValString and UnitString, looked up by the full PLC symbol
        /// path. Because the first failure throws, a constructed instance always holds a parsed,
        /// unit-checked value for every key.
        /// </summary>
        public WinderParameterControl(Dictionary<string, ConfigValue> allParameter)
        {
            structKey = "Winder.strWinderParamExternSet";
            intDistElementKeys = new string[] { "Winder.strWinderParamExternSet.oExtrLenKt_WindingOn" };
            uintVelElementKeys = new string[] { "Winder.strWinderParamExternSet.oExtrVelNormal_WindingOn", "Winder.strWinderParamExternSet.tReductionSlow" };
            uintDelayElementKeys = new string[] { "Winder.strWinderParamExternSet.tReductionMotorOff", "Winder.strWinderParamExternSet.tBrakeDelay" };
            uintMaxVelElementKey = "Winder.strWinderParamExternSet.oExtrVelMax_WindingOn";
            doubleDeccElementKeys = new string[] { "Winder.strWinderParamExternSet.oExtrDeccFullToSlow", "Winder.strWinderParamExternSet.oExtrDeccSlowToStop" };

            // Sizing each value array before parsing lets TryParse write straight into slot i.
            distValues = new int[intDistElementKeys.Length];
            velValues = new uint[uintVelElementKeys.Length];
            delayValues = new uint[uintVelElementKeys.Length];
            deccValues = new double[doubleDeccElementKeys.Length];

            // notCheckedFactor receives the unit factor, which is always 1.0, and is then
            // discarded. The unit helpers are called only so that they throw when a unit does not
            // match.
            string currKey; double notCheckedFactor;




            ConfigValue currConf;

            int currIntDistKey = intDistElementKeys.Length;
            for (int i = 0; i < currIntDistKey; i += 1)
            {
                currKey = intDistElementKeys[i];
                // A missing key and an unparsable value both throw. NumberStyles.Any with
                // invariant culture reads "1,500" as 1500, accepts "1500.00" as 1500 and rejects
                // "1500.5" for an int.
                if (!allParameter.TryGetValue(currKey, out currConf)
                    || !int.TryParse(currConf.ValString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out distValues[i]))
                {
                    throw new PlaceModuleException("Kein lesbarer Wert aus dem Konfigurationsfile für " + currKey + " gefunden!");
                }
                // The value is checked before the unit, so an entry with both a bad value and a
                // bad unit reports the value.
                Distance_ProofUnitAndDetermineFac(currConf.UnitString, out notCheckedFactor);
            }

            int currUintVelKey = uintVelElementKeys.Length;
            for (int i = 0; i < currUintVelKey; i += 1)
            {
                currKey = uintVelElementKeys[i];
                if (!allParameter.TryGetValue(currKey, out currConf)
                    || !uint.TryParse(currConf.ValString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out velValues[i]))
                {
                    throw new PlaceModuleException("Kein lesbarer Wert aus dem Konfigurationsfile für " + currKey + " gefunden!");
                }
                Vel_ProofUnitAndDetermineFac(currConf.UnitString, out notCheckedFactor);
            }

            int currUintDelayKey = uintDelayElementKeys.Length;
            for (int i = 0; i < currUintDelayKey; i += 1)
            {
                currKey = uintDelayElementKeys[i];
                if (!allParameter.TryGetValue(currKey, out currConf)
                    || !uint.TryParse(currConf.ValString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out delayValues[i]))
                {
                    throw new PlaceModuleException("Kein lesbarer Wert aus dem Konfigurationsfile für " + currKey + " gefunden!");
                }
                // Delay entries must be in ms, not in the velocity unit used by the loop above.
                DelayTime_ProofUnitAndDetermineFac(currConf.UnitString, out notCheckedFactor);
            }

            currKey = uintMaxVelElementKey;
            if (!allParameter.TryGetValue(currKey, out currConf)
                || !uint.TryParse(currConf.ValString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out maxVelocity))
            {
                throw new PlaceModuleException("Kein lesbarer Wert aus dem Konfigurationsfile für " + currKey + " gefunden!");
            }
            // The maximum velocity passes the same m/min check as the other velocities.
            Vel_ProofUnitAndDetermineFac(currConf.UnitString, out notCheckedFactor);

            int currDoubleDeccKey = doubleDeccElementKeys.Length;
            for (int i = 0; i < currDoubleDeccKey; i += 1)
            {
                currKey = doubleDeccElementKeys[i];
                if (!allParameter.TryGetValue(currKey, out currConf)
                    || !double.TryParse(currConf.ValString, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out deccValues[i]))
                {
                    throw new PlaceModuleException("Kein lesbarer Wert aus dem Konfigurationsfile für " + currKey + " gefunden!");
                }
                // Deceleration values parse as double, so "12.5" is kept with its fraction. The
                // unit must be (m/min)/s.
                Decc_ProofUnitAndDetermineFac(currConf.UnitString, out notCheckedFactor);
            }
        }



        /// <summary>
        /// Writes the groups in the order distances, velocities, delays, decelerations, and returns
        /// true or throws. No ADS call is caught here, so an exception in a later group leaves the
        /// earlier groups already written to the PLC.
        /// </summary>
        public bool SetParameter(TcAdsClient adsClient)
        {
            if (distValues.Length != intDistElementKeys.Length)
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl: array-Länge " + intDistElementKeys.Length + " stimmt nicht mit werteanzahl " + distValues.Length + " überein!");
            }
            int currLengKey = distValues.Length;
            for (int i = 0; i < currLengKey; i += 1)
            {
                // A four-byte stream holds exactly one Int32 written by the binary writer in
                // little-endian order.
                AdsStream massStream = new AdsStream(4);
                AdsBinaryWriter binMassWriter = new AdsBinaryWriter(massStream);
                // The handle is created for this one write and deleted right after it, so no
                // handles stay open between calls.
                int intValue = adsClient.CreateVariableHandle(intDistElementKeys[i]);
                binMassWriter.Write(distValues[i]);
                adsClient.Write(intValue, massStream);
                adsClient.DeleteVariableHandle(intValue);
            }


            if (velValues.Length != uintVelElementKeys.Length )
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl: array-Länge " + uintVelElementKeys.Length + " stimmt nicht mit werteanzahl " + velValues.Length + " überein!");
            }
            int currVelkey = velValues.Length;
            for (int i = 0; i < currVelkey; i += 1)
            {
                AdsStream massStream = new AdsStream(4);
                AdsBinaryWriter binMassWriter = new AdsBinaryWriter(massStream);
                int intValue = adsClient.CreateVariableHandle(uintVelElementKeys[i]);
                // The uint is written as four unsigned bytes into a stream of the same size.
                binMassWriter.Write(velValues[i]);
                adsClient.Write(intValue, massStream);
                adsClient.DeleteVariableHandle(intValue);
            }

            if (delayValues.Length != uintDelayElementKeys.Length)
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl: array-Länge " + uintVelElementKeys.Length + " stimmt nicht mit werteanzahl " + delayValues.Length + " überein!");
            }
            int currDelKey = delayValues.Length;
            for (int i = 0; i < currDelKey; i += 1)
            {
                AdsStream massStream = new AdsStream(4);
                AdsBinaryWriter binMassWriter = new AdsBinaryWriter(massStream);
                int intValue = adsClient.CreateVariableHandle(uintDelayElementKeys[i]);
                binMassWriter.Write(delayValues[i]);
                adsClient.Write(intValue, massStream);
                adsClient.DeleteVariableHandle(intValue);
            }

            if (deccValues.Length != doubleDeccElementKeys.Length)
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl: array-Länge " + doubleDeccElementKeys.Length + " stimmt nicht mit werteanzahl " + deccValues.Length + " überein!");
            }
            int currDecKey = deccValues.Length;
            for (int i = 0; i < currDecKey; i += 1)
            {
                // Eight bytes hold the double that the writer puts into the stream.
                AdsStream massStream = new AdsStream(8);
                AdsBinaryWriter binMassWriter = new AdsBinaryWriter(massStream);
                int intValue = adsClient.CreateVariableHandle(doubleDeccElementKeys[i]);
                binMassWriter.Write(deccValues[i]);
                adsClient.Write(intValue, massStream);
                adsClient.DeleteVariableHandle(intValue);
            }

            return true;
        }

        /// <summary>
        /// Stores newDecc in the slot whose key is the full-to-slow symbol, then calls
        /// SetParameter, which rewrites every group and not only this value. For example, with 12.5
        /// the value lands at index 0 of deccValues and is sent with all the others.
        /// </summary>
        internal void SetDeccFullToSlowParam(TcAdsClient adsClient, double newDecc)
        {
            string currKey = "Winder.strWinderParamExternSet.oExtrDeccFullToSlow";
            if (doubleDeccElementKeys.Contains(currKey))
            {
                int currDecKey = doubleDeccElementKeys.Length;
                for (int i = 0; i < currDecKey; i += 1)
                {
                    // The loop tests every key, so the last matching slot is the one that counts;
                    // the keys are distinct, so exactly one slot matches.
                    if (doubleDeccElementKeys[i] == currKey)
                    {
                        deccValues[i] = newDecc;
                    }
                }
                SetParameter(adsClient);
            }
            else
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl, SetDeccFullToSlowParam: List<> deccValues enthält nicht dancceWertekey!");
            }
        }

        /// <summary>
        /// Works like SetDeccFullToSlowParam for the slow-to-stop symbol, which sits at index 1,
        /// and likewise rewrites the whole parameter set.
        /// </summary>
        internal void SetDeccSlowToStopParam(TcAdsClient adsClient, double newDecc)
        {
            string currKey = "Winder.strWinderParamExternSet.oExtrDeccSlowToStop";
            if (doubleDeccElementKeys.Contains(currKey))
            {
                int currDecKey = doubleDeccElementKeys.Length;
                for (int i = 0; i < currDecKey; i += 1)
                {
                    if (doubleDeccElementKeys[i] == currKey)
                    {
                        deccValues[i] = newDecc;
                    }
                }
                SetParameter(adsClient);
            }
            else
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl, SetDeccSlowToStopParam: List<> deccValues enthält nicht dancceWertekey!");
            }
        }

        /// <summary>
        /// maxVelocity is a uint, so the &gt; 0.2 test passes for 1 and above and throws only for
        /// 0. The returned units combine so that velocity divided by deceleration gives seconds:
        /// for example, 60 m/min over 30 (m/min)/s is 2 s.
        /// </summary>
        internal void GetValuesToControlDeccFullToSlow(out double decc, out string deccUnit, out uint maxVel, out string maxVelUnit, out string timeUnit)
        {
            if (doubleDeccElementKeys.Contains("Winder.strWinderParamExternSet.oExtrDeccFullToSlow") && maxVelocity > 0.2)
            {
                // Because of the Contains check, the loop below always overwrites this default.
                decc = 0.0;
                int currDecKey = doubleDeccElementKeys.Length;
                for (int i = 0; i < currDecKey; i += 1)
                {
                    if (doubleDeccElementKeys[i] == "Winder.strWinderParamExternSet.oExtrDeccFullToSlow")
                    {
                        decc = deccValues[i];   // assignment to double
                    }
                }
                maxVel = maxVelocity;
                deccUnit = constDeccUnit;
                maxVelUnit = constVelUnit;
                timeUnit = constTimeUnitFromVelDivDecc;
            }
            else
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl, GetValuesToControlDeccFullToSlow: nicht alle nötigen Parameter vorhanden oder maxVelocity <0.2!");
            }
        }

        /// <summary>
        /// Pairs the slow-to-stop deceleration with the tReductionSlow entry. That entry sits in
        /// the velocity array, so it was checked as m/min and is returned with the velocity unit.
        /// </summary>
        internal void GetValuesToControlDeccSlowToStop(out double decc, out string deccUnit, out uint slowVel, out string slowVelUnit, out string timeUnit)
        {
            if (doubleDeccElementKeys.Contains("Winder.strWinderParamExternSet.oExtrDeccSlowToStop") 
                && uintVelElementKeys.Contains("Winder.strWinderParamExternSet.tReductionSlow"))
            {
                decc = 0.0;
                int currDecKey = doubleDeccElementKeys.Length;
                for (int i = 0; i < currDecKey; i += 1)
                {
                    if (doubleDeccElementKeys[i] == "Winder.strWinderParamExternSet.oExtrDeccSlowToStop")
                    {
                        decc = deccValues[i];   // assignment to double
                    }
                }
                // This default is always overwritten, because the Contains check above guarantees
                // that one key matches.
                slowVel = 0;
                int currShortVelKey = uintVelElementKeys.Length;
                for (int i = 0; i < currShortVelKey; i += 1)
                {
                    if (uintVelElementKeys[i] == "Winder.strWinderParamExternSet.tReductionSlow")
                    {
                        slowVel = velValues[i];   // assignment to uint
                    }
                }
                deccUnit = constDeccUnit;
                slowVelUnit = constVelUnit;
                timeUnit = constTimeUnitFromVelDivDecc;
            }
            else
            {
                throw new PlaceModuleException("Fehler in Programmierung bei WinderParameterControl, GetValuesToControlDeccSlowToStop: nicht alle nötigen Parameter vorhanden!");
            }
        }

        /// <summary>
        /// The unit is trimmed and lowercased with the invariant culture before the comparison, so
        /// " (M/MIN)/S " is accepted. The constants are all lowercase, which is what makes this
        /// comparison work. An accepted unit yields the factor 1.0; any other unit throws.
        /// </summary>
        void Decc_ProofUnitAndDetermineFac(string deccUnit, out double deccFac)
        {
            if (deccUnit.Trim().ToLowerInvariant() == constDeccUnit)
            {
                deccFac = 1.0;  // nothing to calculate so far
            }
            else
            {
                throw new PlaceModuleException("In der Konfigurationsdatei entspricht die Maßeinheit der Decceleration der am SPS festgelegten nicht (" + deccUnit + " statt (m/min)/s). Dieser Fall ist programmierseitig nicht vorgesehen.");
            }
        }

        /// <summary>
        /// Applies the same trim-and-lowercase rule to m/min.
        /// </summary>
        void Vel_ProofUnitAndDetermineFac(string velUnit, out double velFac)
        {
            if (velUnit.Trim().ToLowerInvariant() == constVelUnit)
            {
                velFac = 1.0;  // nothing to calculate so far
            }
            else
            {
                throw new PlaceModuleException("In der Konfigurationsdatei entspricht die Maßeinheit der Geschwindigkeit der am SPS festgelegten nicht (" + velUnit + " statt m/min). Dieser Fall ist programmierseitig nicht vorgesehen.");
            }
        }

        /// <summary>
        /// Accepts only ms after trimming and lowercasing, so "MS " passes and "s" throws.
        /// </summary>
        void DelayTime_ProofUnitAndDetermineFac(string delayTimeUnit, out double delayTimeFac)
        {
            if (delayTimeUnit.Trim().ToLowerInvariant() == constDelayTimeUnit)
            {
                delayTimeFac = 1.0;  // nothing to calculate so far
            }
            else
            {
                throw new PlaceModuleException("In der Konfigurationsdatei entspricht die Maßeinheit der 'Dauer' der am SPS festgelegten nicht (" + delayTimeUnit + " statt " + constDelayTimeUnit + "). Dieser Fall ist programmierseitig nicht vorgesehen.");
            }
        }


        /// <summary>
        /// Accepts only mm after trimming and lowercasing; the factor is 1.0 because configuration
        /// and PLC share this unit.
        /// </summary>
        void Distance_ProofUnitAndDetermineFac(string distanceUnit, out double distanceFac)
        {
            if (distanceUnit.Trim().ToLowerInvariant() == constDistUnit)
            {
                distanceFac = 1.0;  // nothing to calculate so far
            }
            else
            {
                throw new PlaceModuleException("In der Konfigurationsdatei entspricht die Maßeinheit der Distanz der am SPS festgelegten nicht (" + distanceUnit + " statt " + constDistUnit + "). Dieser Fall ist programmierseitig nicht vorgesehen.");
            }
        }
    }
}
