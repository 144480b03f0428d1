/*
 * Loads four placement settings from a configuration dictionary into typed fields and writes each
 * one into a member of a PLC structure over ADS. Alongside it sit enums that name the placement,
 * cut, defect, skip and winder modes. The constructor fills the fields that SetParameter later
 * sends. Several enums add alias members after their coded values, and an alias given no explicit
 * value counts on from the member before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using SyraTro.Data.Query;
using SyraTro.Reel;
using SyraTro.Placement;
using SyraTro.Logging;
using TwinCAT.Ads;

namespace SyraTro.Placement
{
	public class PeripheryParameterControl
	{
		private double perimeter;
		private UInt32 increments;
		private bool labelSensorDirect;
		private UInt16 labelToleranceDist;
		/// <summary>
		/// structKey and the four member keys serve twice: as dictionary keys when loading, and as
		/// the symbol path ".OPLACEMENTPARAMETERS.&lt;key&gt;" when writing. Renaming one changes
		/// both lookups.
		/// </summary>
		private String structKey = $"OPLACEMENTPARAMETERS";
		private String doublePerimeterKey = $"CLX_double_perimeter";
		private String uintIncrementsKey = $"CLX_uint_Increments";
		private String booleanLabelSensorSignallingKey = $"CLX_bool_LabelSensorDirect";
		private String ushortLabelToleranceKey = $"CLX_ushort_LabelToleranceDist";
		/// <summary>
		/// Numbers are parsed with invariant culture, so a perimeter of "12.5" reads as 12.5
		/// whatever the machine's locale. A missing key or an unparsable string throws
		/// PlaceModuleException, and the first failure stops the remaining checks.
		/// </summary>
		public PeripheryParameterControl( Dictionary<String, ConfigValue> allParameter)
		{
			ConfigValue temp;
			if( !allParameter.TryGetValue(uintIncrementsKey, out temp) || !UInt32.TryParse(temp.ValString, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out this.increments))
			{
				throw new PlaceModuleException($"Value for uint parameter \"{uintIncrementsKey}\" not found" );
			}
			if( !allParameter.TryGetValue(booleanLabelSensorSignallingKey, out temp) || !Boolean.TryParse(temp.ValString, out this.labelSensorDirect))
			{
				throw new PlaceModuleException($"Value for boolean parameter \"{booleanLabelSensorSignallingKey}\" not found" );
			}
			if( !allParameter.TryGetValue(doublePerimeterKey, out temp) || !Double.TryParse(temp.ValString, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out this.perimeter))
			{
				throw new PlaceModuleException($"Value for boolean parameter \"{doublePerimeterKey}\" not found" );
			}
			if( !allParameter.TryGetValue(ushortLabelToleranceKey, out temp) || !UInt16.TryParse(temp.ValString, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out this.labelToleranceDist))
			{
				throw new PlaceModuleException($"Value for ushort parameter \"{ushortLabelToleranceKey}\" not found" );
			}
		}
		/// <summary>
		/// Each member is written separately: a handle is created by symbol name, a stream sized to
		/// the field's binary width is sent, and the handle is released before the next member. The
		/// method returns true whenever it returns at all.
		/// </summary>
		public Boolean SetParameter( TcAdsClient adsClient)
		{
			// The writer fills the stream from position 0 and the whole stream is written. Its
			// size therefore follows the value's width: 4 bytes for UInt32, 1 for bool, 8 for
			// double and 2 for UInt16.
			AdsStream adsStream = new AdsStream(4);
			AdsBinaryWriter writer = new AdsBinaryWriter( adsStream );
			Int32 hdl = adsClient.CreateVariableHandle( $".{structKey}.{uintIncrementsKey}");
			writer.Write(this.increments);
			adsClient.Write(hdl, adsStream);
			adsClient.DeleteVariableHandle(hdl);

			adsStream = new AdsStream(1);
			writer = new AdsBinaryWriter( adsStream );
			hdl = adsClient.CreateVariableHandle( $".{structKey}.{booleanLabelSensorSignallingKey}");
			writer.Write(this.labelSensorDirect);
			adsClient.Write(hdl, adsStream);
			adsClient.DeleteVariableHandle(hdl);

			adsStream = new AdsStream(8);
			writer = new AdsBinaryWriter( adsStream );
			hdl = adsClient.CreateVariableHandle( $".{structKey}.{doublePerimeterKey}");
			writer.Write(this.perimeter);
			adsClient.Write(hdl, adsStream);
			adsClient.DeleteVariableHandle(hdl);

			adsStream = new AdsStream(2);
			writer = new AdsBinaryWriter( adsStream );
			hdl = adsClient.CreateVariableHandle( $".{structKey}.{ushortLabelToleranceKey}");
			writer.Write(this.labelToleranceDist);
			adsClient.Write(hdl, adsStream);
			adsClient.DeleteVariableHandle(hdl);

			return true;
		}
	}


	public enum AreaVisPlaceMode
	{
		PlaceStart = 0,
		PlaceEnd = 1,
		PlaceStartAndEnd = 2,
		PlaceStartAndMacuEnd = 3,
		PlaceMacuStartAndMacuEnd = 4,
		PlaceMacuStartAndEnd = 5,
		PlaceMacuStart = 6,
		PlaceMacuEnd = 7,
		PlaceIndividualStart = 8,
		/// <summary>
		/// undef takes 9, so the names after it run from 10 to 12.
		/// </summary>
		undef,
		// Names used by Configuration's defaults and by PlaceControl
		VIS_PLACE_AREA_SIMPLIFIED,
		Visalways,
		VisOnlyInCase
	}

	public enum CutAreaHandlingMode
	{
		Ignore = 0,
		CutAlongProtocolAuto = 1,
		CutAlongProtocolAutoWithPlaceEnd,
		CutAlongProtocolInteractive,
		CutFreeAtPosInteractive,
		CutInteractiveAsync,
		undef,
		// Names used by Configuration's defaults and by PlaceControl
		AsyncActivity = CutInteractiveAsync,
		/// <summary>
		/// CUTAREAMODESTART is 7 (undef 6 plus one), so Sync is 8 and AsyncBeforeCut is 9.
		/// AsyncActivity shares 5 with CutInteractiveAsync.
		/// </summary>
		CUTAREAMODESTART = undef + 1,
		Sync,
		AsyncBeforeCut
	}

	public enum DefectHandlingMode
	{
		HandleWithoutCutAuto = 0,
		HandleCutArea = 1,
		Ignore = 2,
		// Names used by Configuration's defaults and by PlaceControl
		DEFECT_MODE_IGNORE_WHEN_EQUAL_OR_AFTER,
		Report,
		Visualize
	}

	public enum DefectVisPlaceMode
	{
		PlaceEachUseArea = 0,
		PlaceArea = 1,
		Ignore = 2,
		// Names used by Configuration's defaults and by PlaceControl
		NoVis = Ignore,
		VIS_PLACE_DEFECTS_WHERE_IDENTIFIED,
		Visalways
	}

	public enum MacuHandlingMode
	{
		HandleCutArea = 0,
		// Names used by Configuration's defaults and by PlaceControl
		MACUMODENORMAL = HandleCutArea,
		/// <summary>
		/// HandleAsDefect follows MACUMODENORMAL (0) and so takes 1.
		/// </summary>
		HandleAsDefect
	}

	public enum MacuVisPlaceMode
	{
		PlaceArea = 0,
		Ignore = 1,
		// Names used by Configuration's defaults and by PlaceControl
		VIS_PLACE_MACU_ON_START_POSITION,
		Visalways
	}

	public enum PlaceOnStackType
	{
		Waste = 0,
		Control = 1,
		None = 2,
		undef = 3,
		// Names used by PlaceControl and WinderInterfaceControl (coded 0, 1, 2 for the PLC)
		Main = Waste,
		Auxiliary = Control,
		Normal = None
	}

	public enum ReelWinderStatus
	{
		NoValidSync = 0,
		OngoingAfterSync = 1,
		AfterLastDefectAfterSync = 2,
		undef = 3,
		// Names used by PlaceControl.ReelStatus and by 007
		Undefined = NoValidSync,
		SlowdownDistNotWorking = OngoingAfterSync,
		UseSlowdownDist = AfterLastDefectAfterSync,
		/// <summary>
		/// STOP is 4, one past undef, and RUNNING and NA follow as 5 and 6. Undefined,
		/// SlowdownDistNotWorking and UseSlowdownDist are only second names for 0 to 2.
		/// </summary>
		STOP = undef + 1,
		RUNNING,
		NA
	}
	

	public enum SkipMode
	{
		SkipAlongProtocolWriteSkipEntries = 0,
		SkipAlongProtocolNoNewSkipEntries = 1,
		IgnoreProtocolSkipsWriteSkipEntries = 2,
		IgnoreAll = 3,
		// Names used by Configuration's defaults and by PlaceControl
		SKIPMODEIGNOREUNTIL,
		HandleAsDefect,
		VisualizeAndHandleAsDefect,
		VisualizeOnly
	}
	public enum WinderControlMode
	{
		Place = 0,
		DeterminePos = 1,
		undef = 2,
		// Names used by PlaceControl and WinderInterfaceControl
		PLACER = Place,
		/// <summary>
		/// Place, PLACER and SlowdownDistPlace all hold 0 and compare equal, so ToString on that
		/// value may yield any of them.
		/// </summary>
		SlowdownDistPlace = Place,
		SlowdownDistVis = DeterminePos
	}

	public enum WinderPositioningStatus
	{
		WaitForPositioning = 0,
		PositioningStarted = 1,
		Slowdown = 2,
		RegularFinalStop = 3,
		FinalStopAfterMachineStop = 4,
		WasteStop = 5,
		Undef = 6,
		// Names used by PlaceControl and WinderInterfaceControl
		NotInitialized = Undef,
		outOfPositioning = WaitForPositioning,
		rampUp = PositioningStarted,
		slowdown = Slowdown,
		inPositioningStop = RegularFinalStop,
		/// <summary>
		/// fullSpeed is 7, one past Undef, so inPositioningWindow is 8 and noFinalStopPosAvailable
		/// is 9. The lower-case names before it reuse 0, 1, 2, 3 and 6.
		/// </summary>
		fullSpeed = Undef + 1,
		inPositioningWindow,
		noFinalStopPosAvailable
	}
}
