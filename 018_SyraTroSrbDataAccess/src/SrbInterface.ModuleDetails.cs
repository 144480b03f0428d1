/*
 * Fills a Mrcrd record with the details of one module: its actual and reference images, its
 * general measurement data, and the results of a color module. Each method logs its own name
 * through Write2Console. It then writes values into SrbRegistryFileData columns by calling
 * detailData.set with the key Globals.valueKeyColDB and checks each result against
 * SyraTroCommon.defaultSuccess. If a required argument is null, a method writes nothing and
 * returns true. The record passed in is the only state the methods change.
 */
using lanlador;
using System;
using System.Windows;
using SyraTro.Reel;

namespace SyraTro.SrbDataAccess
{
    internal partial class SrbInterface : ToolComp
    {
        /// <summary>
        /// Turns the actual and reference BMP byte arrays into Image objects and stores them in the
        /// ImageAct and ImageRef columns. Nothing is written unless all three arguments are
        /// non-null.
        /// </summary>
        private bool setImageDataToMrcrd(
            byte[] image, byte[] refImage, Mrcrd detailData)
        {
            Write2Console("SrbInterface.setImageDataToMrcrd");
            bool everythingWorks = true;

            if (null != image)
            {
                if (null != refImage)
                {
                    if (detailData != null)
                    {
                        everythingWorks = true;

                        Image actImage = null;
                        if (null != image)
                        {
                            actImage = Image.fromBmp(image);
                        }

                        image = null;

                        Image refImag = null;
                        if (null != refImage)
                        {
                            refImag = Image.fromBmp(refImage);
                        }

                        refImage = null;

                        // Each assignment to everythingWorks replaces the one before it. The value
                        // returned comes only from the last set that ran, which here is the
                        // ImageRef write whenever refImag was created.
                        if (actImage != null)
                        {
                            everythingWorks = (SyraTroCommon.defaultSuccess ==
                                detailData.set((UInt32)SrbRegistryFileData.columns.ImageAct, Globals.valueKeyColDB, actImage))
                                            ? true : false;
                        }

                        if (refImag != null)
                        {
                            everythingWorks = (SyraTroCommon.defaultSuccess ==
                                detailData.set((UInt32)SrbRegistryFileData.columns.ImageRef, Globals.valueKeyColDB, refImag))
                                            ? true : false;
                        }
                    }
                }
            }

            return everythingWorks;
        }

        /// <summary>
        /// Writes className to the Name column, the measurement's AbsPosition to Pos, and its Time
        /// to DateRel. It returns true without writing anything when currMeasure or detailData is
        /// null.
        /// </summary>
        private bool initModuleGlobalDetails(MeasureData currMeasure,
            string className, Mrcrd detailData)
        {
            Write2Console("SrbInterface.initModuleGlobalDetails");
            bool everythingWorks = true;
            if (null != currMeasure)
            {
                if (detailData != null)
                {
                    everythingWorks = true;

                    // The three writes run in order and each one overwrites the flag. So the
                    // result shows only whether the DateRel write succeeded.
                    everythingWorks = (SyraTroCommon.defaultSuccess ==
                        detailData.set((UInt32)SrbRegistryFileData.columns.Name, Globals.valueKeyColDB,
                        className)) ? true : false;

                    everythingWorks = (SyraTroCommon.defaultSuccess ==
                        detailData.set((UInt32)SrbRegistryFileData.columns.Pos, Globals.valueKeyColDB,
                        currMeasure.AbsPosition))
                                    ? true : false;

                    everythingWorks = (SyraTroCommon.defaultSuccess ==
                        detailData.set((UInt32)SrbRegistryFileData.columns.DateRel,
                            Globals.valueKeyColDB, currMeasure.Time))
                            ? true : false;
                }
            }
            return everythingWorks;
        }

        /// <summary>
        /// Writes the color result of one field. This includes its group and name, its Lab
        /// differences from the nominal values, its actual and nominal RGB colors, its delta E, and
        /// its tolerance. Only currDefect and detailData are checked for null, so refData and
        /// fieldData must be non-null whenever those two are.
        /// </summary>
        private bool initColorModuleDetails(ColorModulesMeasureData currDefect,
            ColorModulesReferenceData refData, ColorModulesFieldParameterData fieldData,
            Mrcrd detailData)
        {
            Write2Console("SrbInterface.initColorModuleDetails");
            bool everythingWorks = true;
            if (null != currDefect)
            {
                if (detailData != null)
                {
                    everythingWorks = true;

                    everythingWorks = (SyraTroCommon.defaultSuccess ==
                        detailData.set((UInt32)SrbRegistryFileData.columns.Cluster, Globals.valueKeyColDB,
                        fieldData.GroupName())) ? true : false;

                    everythingWorks = (SyraTroCommon.defaultSuccess ==
                        detailData.set((UInt32)SrbRegistryFileData.columns.Field, Globals.valueKeyColDB,
                        currDefect.Name())) ? true : false;

                    // The Lab deltas are written only when both arrays hold exactly three values,
                    // in L, a, b order. For example, actual {52, 3, -1} against nominal {50, 2, 0}
                    // gives DeltaL 2, DeltaA 1 and DeltaB -1.
                    double[] currLab = currDefect.ActLab();
                    double[] nomLab = refData.NomLab();

                    if (null != currLab && currLab.Length == 3)
                    {
                        if (null != nomLab && nomLab.Length == 3)
                        {
                            everythingWorks = (SyraTroCommon.defaultSuccess ==
                                detailData.set((UInt32)SrbRegistryFileData.columns.DeltaL, Globals.valueKeyColDB,
                                (currLab[0] - nomLab[0]) )) ? true : false;
                            everythingWorks = (SyraTroCommon.defaultSuccess ==
                                detailData.set((UInt32)SrbRegistryFileData.columns.DeltaA, Globals.valueKeyColDB,
                                (currLab[1] - nomLab[1]) )) ? true : false;
                            everythingWorks = (SyraTroCommon.defaultSuccess ==
                                detailData.set((UInt32)SrbRegistryFileData.columns.DeltaB, Globals.valueKeyColDB,
                                (currLab[2] - nomLab[2]) )) ? true : false;
                        }
                    }

                    // The RGB values come in as doubles and are cast to byte, which drops any
                    // fraction: 127.9 becomes 127. The color is stored only when the array has
                    // exactly three channels.
                    double[] color = currDefect.ActRgb();
                    if (null != color && color.Length == 3)
                    {
                        Rgb24 imageColor = new Rgb24((byte)color[0], (byte)color[1], (byte)color[2]);

                        everythingWorks = (SyraTroCommon.defaultSuccess ==
                            detailData.set((UInt32)SrbRegistryFileData.columns.ImageColor,
                            Globals.valueKeyColDB, imageColor))
                            ? true : false;
                    }

                    // The color variable is reused for the nominal RGB taken from refData, which
                    // goes to ImageRefColor under the same three-channel rule.
                    color = refData.NomRgb();
                    if (null != color && color.Length == 3)
                    {
                        Rgb24 imageColor = new Rgb24((byte)color[0], (byte)color[1], (byte)color[2]);

                        everythingWorks = (SyraTroCommon.defaultSuccess ==
                            detailData.set((UInt32)SrbRegistryFileData.columns.ImageRefColor,
                            Globals.valueKeyColDB, imageColor))
                            ? true : false;
                    }

                    // A NaN delta E is left out, so the DeltaE column is not written at all for
                    // that record.
                    if (!double.IsNaN(currDefect.De()))
                    {
                        everythingWorks = (SyraTroCommon.defaultSuccess ==
                            detailData.set((UInt32)SrbRegistryFileData.columns.DeltaE,
                                Globals.valueKeyColDB, currDefect.De()))
                                ? true : false;
                    }

                    // The field's tolerance is stored as De_max only when it is a number. Because
                    // this is the last conditional write, it decides the returned flag whenever it
                    // runs.
                    if (!double.IsNaN(fieldData.Tolerance()))
                    {
                        everythingWorks = (SyraTroCommon.defaultSuccess ==
                            detailData.set((UInt32)SrbRegistryFileData.columns.De_max,
                                Globals.valueKeyColDB, fieldData.Tolerance()))
                                ? true : false;
                    }
                }
            }
            return everythingWorks;
        }
    }
}
