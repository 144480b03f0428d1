/*
 * Derives two thresholds from a two-element min/max array by taking the points one quarter and
 * three quarters of the way from the first value to the second. Input that is null or not exactly
 * two long yields null, and any exception is logged through Log.Save and also yields null.
 */
using SyraTro.Logging;
using System;
using System.Reflection;

namespace SyraTro.Misc
{
    public class FilterUtilities
    {
        public FilterUtilities()
        {
        }

        public static double[] GetTwoThresholdsFromDefectMinMaxValue(double[] minMaxVals, bool isPositive)
        {
            double[] thresholds = null;
            try
            {
                if(minMaxVals != null)
                {
                    if(minMaxVals.Length == 2)
                    {
                        double[] temp = new double[2];

                        // With min 0 and max 8 the step is 2, giving 2 here and 6 below; the
                        // three-quarter value is the quarter step times three, not a separate
                        // division.
                        double resultPos = minMaxVals[0] + (minMaxVals[1] - minMaxVals[0]) / 4;
                        double resultNeg = minMaxVals[0] + (minMaxVals[1] - minMaxVals[0]) / 4 * 3;

                        if (isPositive)
                        {
                            temp[0] = resultPos;
                            temp[1] = resultNeg;
                        }
                        else
                        {
                            temp[0] = resultPos;
                            temp[1] = resultNeg;
                        }

                        thresholds = temp;
                    }
                }
            
                return thresholds;
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.SYSTEM, Log.LogLevel.ERROR, MethodInfo.GetCurrentMethod(), "", e.ToString());
                return null;
            }
        }
    }
}
