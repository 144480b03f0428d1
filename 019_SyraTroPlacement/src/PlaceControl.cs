/*
 * Drives stop placement on a reel winder for a list of coming defect positions. The constructor
 * reads the configuration and PLC parameters, rejects some option combinations, and opens the
 * winder interface, falling back to a no-winder mode when the connection fails. It then builds the
 * defect list. Load converts the millimetre parameters into reel units and syncs the winder to the
 * start offset. Sync and the cyclic Update then keep the list in step with the winder position and
 * hand the next stop position to the winder. Inside the class, positions are reel units; they are
 * multiplied by unitFacTomm before reaching the winder, which works in millimetres, and placement
 * stays off until the first Sync after Load sets posValidAfterFirstSync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SyraTro.Data.Query;
using SyraTro.Misc;
using SyraTro.Reel;

namespace SyraTro.Placement
{
  public partial class PlaceControl
  {
    /// <summary>
    /// Status returned by Load, which hands back the connection mode the constructor chose (Ok or
    /// NoWinderMode); Normal shares the value 0 with Ok.
    /// </summary>
    public enum PlaceStatus
    {
      Ok,
      NoWinderMode, // cannot connect to PLC
      WinderSimuMode, // exists, not used
      undef,
      // Names used by 007's rewind work area
      Normal = Ok,
      /// <summary>
      /// undef is 3, so Abort becomes 4 and the two speed values become 5 and 6, clear of the first
      /// four members.
      /// </summary>
      Abort = undef + 1,
      ReelMotorSpeedMmSecTooLow,
      ReelMotorSpeedMmSecTooHigh
    }

    /// <summary>
    /// Sentinel for "no position": every real position compares greater, which the cut code tests
    /// through cutPosition &gt; InvalidPosConst and cutPosition &lt;= InvalidPosConst.
    /// </summary>
    const double InvalidPosConst = double.MinValue;
    /// <summary>
    /// Sentinel area number for "nothing stored"; while it is held, Skip's comparisons against
    /// nextPlaceDefAreaNb fall through to the plain skip branch.
    /// </summary>
    const int InvalidAreaNbConst = int.MinValue;

    /// <summary>
    /// Set by the constructor to Ok or NoWinderMode and returned unchanged by every Load call.
    /// </summary>
    private PlaceStatus winderConnectionMode = PlaceStatus.undef;

    /// <summary>
    /// Cursor over the coming defect positions; Load fills it from reel data, while Update and Sync
    /// step it forward as the winder position advances.
    /// </summary>
    private NextDefectsList  nextDefects     = null;

    // from configuration
    private Configuration    _configuration;
    private string           _configDirectory;

    private WinderControlMode winderMode;

    /// <summary>
    /// Index 0 holds the defect position divisor and index 1 the replay position divisor; both stay
    /// 0 unless both PLC parameters are present.
    /// </summary>
    private uint[] defectAreaConfigParts;
    /// <summary>
    /// Reel start offset in mm; 0 when the parameter is absent, and its sign is not checked.
    /// </summary>
    private double initialOffsetMM;
    /// <summary>
    /// Passed to the defect list, converted to units, only when MACU area stops are enabled; it
    /// defaults to the tolerance distance.
    /// </summary>
    private double wasteStopMinLenMM;
    /// <summary>
    /// Read from the PLC parameters only when defect visualisation is NoVis; otherwise it keeps the
    /// default 1.
    /// </summary>
    private uint   nbUsesYStop;

    private WinderInterfaceControl          winderCtrl      = null;
    /// <summary>
    /// Winder status seen in the previous Update; comparing it with the current one detects the
    /// moment the winder comes to a stop.
    /// </summary>
    private WinderInterfaceControl.WinderStatus lastStatus       = WinderInterfaceControl.WinderStatus.Stop;
    /// <summary>
    /// Last stop position handed to the winder, in reel units. While it holds the sentinel, both
    /// placement checks in Update come out true, so Update requests a new placement once positions
    /// are valid.
    /// </summary>
    private double                          nextPlacePos    = InvalidPosConst;
    /// <summary>
    /// Area number of the stored stop; Skip compares the skipped defect's area with it.
    /// </summary>
    private int                             nextPlaceDefAreaNb = InvalidAreaNbConst;
    private bool                            endOfReelReached = false;
    private bool                            isReelLoaded     = false;

    /// <summary>
    /// Load sets it from the data server. Reel positions are multiplied by it before they go to the
    /// winder, and winder values are divided by it; for example, with 0.5 a winder position of 1000
    /// mm reads as 2000 units.
    /// </summary>
    private double unitFacTomm = 0.0; // MM * unitFacTomm = unit
    /// <summary>
    /// Format length in reel units; used to derive the label distance sent to the winder.
    /// </summary>
    private double formatLen = 0.0; // unit
    /// <summary>
    /// Extended defect whose end stop may still need placing; placeNextDefPosAfter consumes it and
    /// always resets it to null.
    /// </summary>
    private DefectPlaceProp defectJustPlaced = null;
    /// <summary>
    /// Mandatory positive tolerance in mm; the constructor throws if it is missing, not a number,
    /// not above 0 or not in mm.
    /// </summary>
    private double toleranceDistMM = 0.0;
    /// <summary>
    /// Load recomputes this as toleranceDistMM / unitFacTomm; for example, 2 mm with a factor of
    /// 0.5 gives 4 units.
    /// </summary>
    private double toleranceDistUnit = 0.0;

    /// <summary>
    /// Position used when no winder is connected; Load and Sync set it.
    /// </summary>
    private double currentPosNoWinderMode = 0.0;
    /// <summary>
    /// False after Load and after InsertAsyncCut, true after Sync. It gates placement, cut
    /// activation, ReelStatus and the run-through bookkeeping in Update.
    /// </summary>
    private bool posValidAfterFirstSync = false;

    /// <summary>
    /// True between ActivateCut(true) and a successful ActivateCut(false); it suppresses
    /// run-through marking in Update.
    /// </summary>
    private bool reelCutActive = false;
    /// <summary>
    /// Start of a cut in reel units, or the sentinel; InsertAsyncCut also stores a pending async
    /// cut here without setting reelCutActive.
    /// </summary>
    private double cutPosition = InvalidPosConst;
    /// <summary>
    /// Each mm value below is optional and defaults to 0; Load converts each into the matching unit
    /// field by dividing by unitFacTomm.
    /// </summary>
    private double freeCutOffsetMM = 0.0;
    private double freeCutOffset = 0.0;
    private double areaStopOffsetMM = 0.0;
    private double areaStopOffset = 0.0;
    private double singleStopOffsetMM = 0.0;
    private double singleStopOffset = 0.0;
    
    /// <summary>
    /// Flags derived once from the area visualisation mode; they decide whether area end stops are
    /// placed and whether MACU stops are flagged.
    /// </summary>
    private bool placeAreaStart;
    private bool placeAreaEnd;
    private bool placeAreaMacuStart;
    private bool placeAreaMacuEnd;
    /// <summary>
    /// True only for CutAreaHandlingMode.AsyncActivity; it enables InsertAsyncCut and the async cut
    /// check in Sync.
    /// </summary>
    private bool asyncCut;
    /// <summary>
    /// Resolves "config" against the entry assembly's path, which yields a config directory beside
    /// the executable. Every failure to load or validate throws PlaceModuleException, so a
    /// constructed instance always has a configuration.
    /// </summary>
    public PlaceControl()
    { 
      _configDirectory = new Uri(
        new Uri(System.Reflection.Assembly.GetEntryAssembly().Location), @"config").LocalPath;
      _configuration = new Configuration(_configDirectory);
      // A failed load nulls the configuration, which ends in the final else throwing "Missing or
      // bad configuration".
      if (!(_configuration != null && (_configuration.LoadConfigFromFile() == true)))
	_configuration = null;

      if (_configuration != null)
	{
	  // check some constellations which are not valid
	  if (_configuration.PlacementHowToVisPlaceArea == AreaVisPlaceMode.VisOnlyInCase)
	    {

	      // Rejects showing the area only in case while MACU is handled as a defect or defects are
	      // only reported, combined with Sync cut handling.
	      if (_configuration.PlacementHowToHandleMacu == MacuHandlingMode.HandleAsDefect
		  ||
		  _configuration.PlacementHowToHandleDefects == DefectHandlingMode.Report)
		{
		  if (_configuration.PlacementHowToHandleCutAreas == CutAreaHandlingMode.Sync)
		    throw new PlaceModuleException("Unsupported configuration option for placeArea visualisation: Stop vis but Sync asap (in the past) for area cuts");
		}

	    }

	  // Defects cannot be set to be visualised while defect visualisation is switched off.
	  if (_configuration.PlacementHowToVisPlaceDefects == DefectVisPlaceMode.NoVis
	      &&
	      _configuration.PlacementHowToHandleDefects == DefectHandlingMode.Visualize)
	    {
	      throw new PlaceModuleException ("Unsupported configuration option for defect visualisation: No vis but Vis defects");
	    }

	  // JustVisNoPlace puts the winder into the visualisation slowdown mode. Placement code
	  // elsewhere in the class acts only in SlowdownDistPlace mode, so no stops are sent in the
	  // other mode.
	  WinderControlMode winderCtrlMode;
	  if (_configuration.PlacementJustVisNoPlace)
	    winderCtrlMode = WinderControlMode.SlowdownDistVis;
	  else
	    winderCtrlMode = WinderControlMode.SlowdownDistPlace;

	  // use winder simulation mode if connection cannot be established
	  try
	    {
	      // Only WinderConnectException switches to no-winder mode; any other exception from the
	      // interface leaves the constructor.
	      winderCtrl = new WinderInterfaceControl(
						       _configuration.ADSNetId,
						       _configuration.ADSPort,
						       winderCtrlMode,
						       _configuration.PLCParameters.ToDictionary());
	      winderConnectionMode = PlaceStatus.Ok;
	    }
	  catch (WinderConnectException )
	    {
	      winderCtrl = null;
	      winderConnectionMode = PlaceStatus.NoWinderMode;
	    }


	  // Both divisors default to 0 and are only replaced when both PLC parameters exist, so a
	  // single one alone is ignored.
	  defectAreaConfigParts = new uint[2];
	  defectAreaConfigParts[0] = defectAreaConfigParts[1] = 0;

	  if (_configuration.PLCParameters.ToDictionary().ContainsKey(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 DefectPosAreaConfigAposDivisors]))
	    {
	      if (_configuration.PLCParameters.ToDictionary().ContainsKey(
		    WinderInterfaceControl.WinderConfigParams[
					(int)WinderInterfaceControl.WinderConfigParamIndex
					      .ReplayPosAreaConfigRposDivisors]))
		{

		  ConfigValue val =
		    _configuration.PLCParameters.ToDictionary()[
		      WinderInterfaceControl.WinderConfigParams[
								 (int)WinderInterfaceControl.WinderConfigParamIndex.
								 DefectPosAreaConfigAposDivisors]];
		  // Values must parse as unsigned integers in the invariant culture; a bad value throws
		  // instead of falling back to 0.
		  if (
		      !uint.TryParse(val.ValString, NumberStyles.Integer,
				      NumberFormatInfo.InvariantInfo, out defectAreaConfigParts[0]))
		    {
		      throw new PlaceModuleException("Bad PlacementAreaConfigApos");
		    }

		  val =
		    _configuration.PLCParameters.ToDictionary()[
		      WinderInterfaceControl.WinderConfigParams[
								 (int)WinderInterfaceControl.WinderConfigParamIndex.
								 ReplayPosAreaConfigRposDivisors]];
		  if (
		      !uint.TryParse(val.ValString, NumberStyles.Integer,
				      NumberFormatInfo.InvariantInfo, out defectAreaConfigParts[1]))
		    {
		      throw new PlaceModuleException("Bad PlacementAreaConfigRpos");
		    }

		}
	    }

	  ConfigValue cfgval;
	  // The tolerance is parsed first because the waste stop minimum length below falls back to
	  // it.
	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 ToleranceDist], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo, out toleranceDistMM))
		{
		  throw new PlaceModuleException("Bad tolerance dist PLC parameter");
		}
	      if (toleranceDistMM <= 0.0)
		{
		  throw new PlaceModuleException("Negative tolerance dist PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException((
				 "Unit of tolerance dist PLC parameter is not \"mm\", but \"" + cfgval.UnitString
				  + "\""));
		}
	      // Placeholder only; Load replaces it with the tolerance converted to reel units.
	      toleranceDistUnit = 1.0;
	    }
	  else
	    {
	      throw new PlaceModuleException("Missing tolerance dist setting in PLC parameters");
	    }

	  // Optional; parsed as an invariant double, must carry unit mm, and any sign is accepted.
	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 ReelStartOffset], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo, out initialOffsetMM))
		{
		  throw new PlaceModuleException(
						  "Bad start offset PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException((
						    "Unit of reel start offset PLC parameter is not \"mm\", but \"" +
						    cfgval.UnitString + "\""));
		}
	    }
	  else
	    {
	      initialOffsetMM = 0.0;
	    }

	  // When absent, the waste stop minimum length equals the tolerance distance, for example 5
	  // mm.
	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 WasteStopMinLen], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo, out wasteStopMinLenMM))
		{
		  throw new PlaceModuleException("Bad waste stop min length PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException(
						  ("Unit of waste stop min length PLC parameter is not \"mm\", but \"" +
						    cfgval.UnitString
						    + "\""));
		}
	    }
	  else
	    {
	      wasteStopMinLenMM = toleranceDistMM;
	    }

	  // Free cut offset, area stop offset and single stop offset all follow the same pattern:
	  // optional, invariant double, unit mm, 0 when absent. The unit-field values set here are
	  // overwritten in Load.
	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 FreeCutOffset], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo, out freeCutOffsetMM))
		{
		  throw new PlaceModuleException(
						  "Bad free cut offset PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException((
						    "Unit of free cut offset PLC parameter is not \"mm\", but \"" +
						    cfgval.UnitString
						    + "\""));
		}
	      freeCutOffset = 1.0;
	    }
	  else
	    {
	      freeCutOffsetMM = freeCutOffset = 0.0;
	    }

	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 AreaStopOffset], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo, out areaStopOffsetMM))
		{
		  throw new PlaceModuleException("Bad area stop offset PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException((
						    "Unit of area stop offset PLC parameter is not \"mm\", but \"" +
						    cfgval.UnitString
						    + "\""));
		}
	      areaStopOffset = 1.0;
	    }
	  else
	    {
	      areaStopOffsetMM = areaStopOffset = 0.0;
	    }

	  if (_configuration.PLCParameters.ToDictionary().TryGetValue(
								       WinderInterfaceControl.WinderConfigParams[
														 (int)WinderInterfaceControl.WinderConfigParamIndex.
														 SigleStopOffset], out cfgval))
	    {
	      if (!double.TryParse(cfgval.ValString, NumberStyles.Float,
				    NumberFormatInfo.InvariantInfo,
				    out singleStopOffsetMM))
		{
		  throw new PlaceModuleException(
						  "Bad defect stop offset PLC parameter");
		}
	      if (cfgval.UnitString.Trim().ToLowerInvariant() != "mm")
		{
		  throw new PlaceModuleException((
						    "Unit of defect stop offset PLC parameter is not \"mm\", but \"" +
						    cfgval.UnitString
						    + "\""));
		}
	      singleStopOffset = 1.0;
	    }
	  else
	    {
	      singleStopOffsetMM = singleStopOffset = 0.0;
	    }

	  // The parameter is read only under NoVis; the braces below belong to the inner TryGetValue
	  // test, not to the NoVis test.
	  nbUsesYStop = 1; // default

	  if (_configuration.PlacementHowToVisPlaceDefects == DefectVisPlaceMode.NoVis)
	    if (_configuration.PLCParameters.ToDictionary().TryGetValue(
		          WinderInterfaceControl.WinderConfigParams[
					      (int)WinderInterfaceControl.WinderConfigParamIndex.
						NbUsesYStopAMethod],
		          out cfgval))
	    {
	      if (!uint.TryParse(cfgval.ValString, NumberStyles.Integer,
				  NumberFormatInfo.InvariantInfo, out nbUsesYStop))
		{
		  throw new PlaceModuleException(
						  "Bad NbUsesYStopAMethod PLC parameter");
		}
	    }

	  // defect positions are alway ordered increasing even if reel is spooled reversely
	  // so, do spool tracking in positive direction
	  nextDefects = new NextDefectsList(
					     (ushort)WinderInterfaceControl.WinderConfigParams.Length,
					     _configuration.PlacementHowToPlaceStartInFormat,
					     _configuration.PlacementAdaptPlaceEnd,
					     _configuration.PlacementHowToVisPlaceMacu
					     == MacuVisPlaceMode.Visalways,
					     _configuration.PlacementHowToVisPlaceDefects
					     == DefectVisPlaceMode.Visalways,
		                       (_configuration.PlacementHowToVisPlaceDefects
					     == DefectVisPlaceMode.NoVis),
					     (_configuration.PlacementHowToHandleSkips
					      == SkipMode.HandleAsDefect)
					     || (_configuration.PlacementHowToHandleSkips
						   == SkipMode.VisualizeAndHandleAsDefect
						),
					     _configuration.PlacementHowToHandleSkips
					     == SkipMode.VisualizeAndHandleAsDefect
			|| _configuration.PlacementHowToHandleSkips
			== SkipMode.VisualizeOnly,
					     _configuration.PlacementHowToHandleMacu,
					     _configuration.PlacementHowToHandleDefects,
					     _configuration.PlacementHowToHandleCutAreas,
					     _configuration.PlacementHowToStartHandleInFormat,
					     _configuration.PlacementAdaptEndHandle);


	  // init
	  lastStatus = WinderInterfaceControl.WinderStatus.Stop;
	  // With a connected winder in place mode, this also sends position 0 to the winder, so no
	  // stale stop remains pending.
	  clearNextPlace();
	  endOfReelReached = false;
	  currentPosNoWinderMode = 0.0;
	  posValidAfterFirstSync = false;
	  isReelLoaded = false;
	  unitFacTomm = 0.0;
	  formatLen = 0.0;
	  reelCutActive = false;
	  cutPosition = InvalidPosConst;
	  // The MACU flags and the plain area start flag exclude each other: any shown area mode sets the
	  // MACU ones, so placeAreaStart stays false.
	  placeAreaMacuStart = _configuration.PlacementHowToVisPlaceArea
			       == AreaVisPlaceMode.Visalways
			       || _configuration.PlacementHowToVisPlaceArea
			       == AreaVisPlaceMode.VisOnlyInCase;
	  // placeAreaMacuEnd uses the same test as placeAreaMacuStart, so the two are always equal.
	  placeAreaMacuEnd = _configuration.PlacementHowToVisPlaceArea
		               == AreaVisPlaceMode.Visalways
	                       || _configuration.PlacementHowToVisPlaceArea
			       == AreaVisPlaceMode.VisOnlyInCase;
	  placeAreaStart = !placeAreaMacuStart
	                       && (_configuration.PlacementHowToVisPlaceArea
			           == AreaVisPlaceMode.Visalways
		                   || _configuration.PlacementHowToVisPlaceArea
				       == AreaVisPlaceMode.VisOnlyInCase);
	  // placeAreaEnd is true for both shown-area modes, so area end stops are placed whenever
	  // areas are visualised.
	  placeAreaEnd = (_configuration.PlacementHowToVisPlaceArea
			       == AreaVisPlaceMode.Visalways
	                   || _configuration.PlacementHowToVisPlaceArea
			       == AreaVisPlaceMode.VisOnlyInCase);
	  // Only AsyncActivity enables the async cut path; AsyncBeforeCut is instead handled at area
	  // stops in ActivateCut.
	  asyncCut = _configuration.PlacementHowToHandleCutAreas
	             == CutAreaHandlingMode.AsyncActivity;
	}
      else
	{
	  throw new PlaceModuleException("Missing or bad configuration");
	}
    }

    /// <summary>
    /// Converts the configured start offset from mm into reel units and loads with adaptation on.
    /// For example, 200 mm at a factor of 0.5 gives 400 units, to which Load adds the offset the
    /// defect list reports.
    /// </summary>
    public PlaceStatus LoadDefault(
      DataQuery dataserver,
      out double offset)
    {
      // initialOffset is assumed to be in mm and is unit-converted here
      double convfac = ProtocolInterface.UnitToMMFac(dataserver);
      double initialOffset = initialOffsetMM / convfac;

      PlaceControl.PlaceStatus rc = Load(dataserver, initialOffset, true, out offset);

      return rc;
    }

    /// <summary>
    /// Loads with adaptation on and discards the adapted starting offset.
    /// </summary>
    public PlaceStatus Load(
      DataQuery dataserver,
      double generalStartingOffset)
    {
      double dontcare;
      return Load(dataserver, generalStartingOffset, true, out dontcare);
    }

    // returns WinderStatus, which indicates simulation mode if winder cannot be controlled
    // defect positions and variables are all relative to reel start
    public PlaceStatus Load(
      DataQuery dataserver,
      double generalStartingOffset,
      bool adapt,
      out double startingOffset)
    {
      // The data server supplies the unit factor, format length and reel data, so a null server is
      // rejected before any state changes.
      if (dataserver == null)
	{
	  throw new PlaceModuleException(
					  "PlaceControl::Load needs valid dataserver");
	}

      startingOffset = generalStartingOffset;

      // Dist = unit * unitFacTomm
      unitFacTomm = ProtocolInterface.UnitToMMFac(dataserver);

      // Dist = Unit * unitFacTomm
      toleranceDistUnit = toleranceDistMM / unitFacTomm;
      // Every offset and tolerance is rescaled for the loaded reel; for example, an area stop
      // offset of 15 mm at 0.5 mm per unit becomes 30 units.
      freeCutOffset = freeCutOffsetMM / unitFacTomm;
      areaStopOffset = areaStopOffsetMM / unitFacTomm;
      singleStopOffset = singleStopOffsetMM / unitFacTomm;
      formatLen = ProtocolInterface.GetFormatLength(dataserver);

      double adaptOffset = 0.0;
      // Default marks per format, used when there is no defect list to report a count.
      uint nbMarksPerFormat = 4;
      if (nextDefects != null)
	{
          // Fills the list for this reel. The waste stop length is passed in units only when MACU
          // area stops are on, otherwise as 0; the list also returns the adapt offset and the
          // marks per format.
          nextDefects.InitFromReelData(
	      dataserver,
	      defectAreaConfigParts,
	      nbUsesYStop,
	      toleranceDistUnit,
	      placeAreaMacuStart || placeAreaMacuEnd ? wasteStopMinLenMM / unitFacTomm : 0.0,
	      out adaptOffset,
	      out nbMarksPerFormat);
	}

      // The reel counts as loaded from here on, but placement waits for the first Sync.
      isReelLoaded = true;
      posValidAfterFirstSync = false;

      // Sends the label distance formatLen / marks to the winder; for example, 1000 units and 4
      // marks give 250 units, which is 125 mm at 0.5.
      SetNbMarkersPerFormatLen(nbMarksPerFormat);
      if (adapt)
	{
	// The adapt offset shifts the start position the winder is synced to and is returned through
	// startingOffset.
	startingOffset += adaptOffset;
	}

      if (winderCtrl != null)
	{
	  // The mm position is truncated by the int cast (for example, 400.7 units × 0.5 = 200.35
	  // becomes 200), whereas Sync rounds by adding 0.5.
	  if (!winderCtrl.SyncPos((int)(startingOffset * unitFacTomm)))
	    {
	      throw new PlaceModuleException("Winder positioning init (sync) failed on start offset "
		+ (startingOffset * unitFacTomm).ToString() + " MM");
	    }
	  // Drops any stop left from a previous reel after the winder has been resynced.
	  clearNextPlace();
	  endOfReelReached = false;
	}
      else
	{
	  currentPosNoWinderMode = startingOffset;
	}

      if (nextDefects != null)
	{
	  // Moves the list cursor to the start; positions are shifted back by the single and area stop
	  // offsets, so they match the defect positions pushed forward by CalcShiftedDefStopPos.
	  bool rc = nextDefects.SpoolToPos(
	    CalcShiftedSyncPos(startingOffset, false),
	    CalcShiftedSyncPos(startingOffset, true),
	    toleranceDistUnit);
	}

      // A cut state from a previous reel never carries over.
      reelCutActive = false;
      cutPosition = InvalidPosConst;

      return winderConnectionMode;
    }

    /// <summary>
    /// Without a winder there is no label counter, so the answer is false.
    /// </summary>
    public bool LabelCounterFail()
    {
      if (winderCtrl != null)
	{
	  return winderCtrl.LabelCounterFail();
	}
      return false;
    }

    /// <summary>
    /// The unit is always reported as mm/sec; without a winder the velocity is 0.
    /// </summary>
    public UInt32 Velocity(out string velUnit)
    {
      velUnit = "mm/sec";
      if (winderCtrl != null)
	{
	  return winderCtrl.CurrentVelocity();
	}
      return (0);
    }

    /// <summary>
    /// Returns false with zero values and empty unit strings when no winder is connected; otherwise
    /// the winder fills every output.
    /// </summary>
    public bool GetValuesToControlFullToSlow(
      out double decc,
      out string deccUnit,
      out UInt32 maxVel,
      out string maxVelUnit,
      out string timeUnit)
    {
      if (winderCtrl != null)
	{
	  winderCtrl.GetValuesToControlFullToSlow(
	    out decc,
	    out deccUnit,
	    out maxVel,
	    out maxVelUnit,
	    out timeUnit);
	  return true;
	}
      else
	{
	  decc = 0.0;
	  deccUnit = "";
	  maxVel = 0;
	  maxVelUnit = "";
	  timeUnit = "";
	  return false;
	}
    }

    /// <summary>
    /// Returns whether a winder took the value; without one, nothing is stored.
    /// </summary>
    public bool SetDeccFullToSlow(
      double decc)
    {
      if (winderCtrl != null)
	{
	  winderCtrl.SetDeccFullToSlow(decc);
	  return true;
	}
      else
	return false;
    }

    /// <summary>
    /// Counterpart of GetValuesToControlFullToSlow for the slow-to-stop phase, with the same
    /// no-winder defaults.
    /// </summary>
    public bool GetValuesToControlSlowToStop(
      out double decc,
      out string deccUnit,
      out UInt32 slowVel,
      out string slowVelUnit,
      out string timeUnit)
    {
      if (winderCtrl != null)
	{
	  winderCtrl.GetValuesToControlSlowToStop(
	    out decc,
	    out deccUnit,
	    out slowVel,
	    out slowVelUnit,
	    out timeUnit);
	  return true;
	}
      else
	{
	  decc = 0.0;
	  deccUnit = "";
	  slowVel = 0;
	  slowVelUnit = "";
	  timeUnit = "";
	  return false;
	}
    }

    /// <summary>
    /// Returns whether a winder took the value; without one, nothing is stored.
    /// </summary>
    public bool SetDeccSlowToStop(
      double decc)
    {
      if (winderCtrl != null)
	{
	  winderCtrl.SetDeccSlowToStop(decc);
	  return true;
	}
      else
	return false;
    }

    /// <summary>
    /// Derives marks per format from the winder's label distance in mm. For example, 50 mm at 0.5
    /// mm per unit is 100 units; a format of 1000 units gives 10 marks. Returns 0 when there is no
    /// winder or any of the three values is not positive.
    /// </summary>
    public UInt32 NbMarkersPerFormatLen()
    {
      // Dist = marks * Dist / mark
      double lendistMM = 0.0;
      if (winderCtrl != null)
	{
	  lendistMM = winderCtrl.GetLabelDist();
	}

      if (lendistMM > 0.0)
	{
	  if (unitFacTomm > 0.0)
	    {
	      if (formatLen > 0.0)
		{
		  // Unit = Dist / (Dist / unit)
		  return (uint)Math.Round(formatLen / (lendistMM / unitFacTomm));
		}
	    }
	}

      return 0;
    }

    /// <summary>
    /// Needs a winder and more than one mark. It returns true even when formatLen is 0 and no
    /// distance is sent.
    /// </summary>
    public bool SetNbMarkersPerFormatLen(
      uint nbMarks)
    {
      if (winderCtrl != null)
	{
	  if (nbMarks > 1)
	    {
	      // unit = Unit / Marks
	      double lendist = formatLen / nbMarks;
 
	      if (lendist > 0.0)
	        winderCtrl.SetLabelDist(lendist * unitFacTomm);

	      return true;
	    }
	}
      return false;
    }

    /// <summary>
    /// Without a winder, the status is always NotInitialized.
    /// </summary>
    public WinderPositioningStatus PositioningStatus()
    {
      if (winderCtrl != null)
	{
	  return winderCtrl.PositioningStatus();
	}

      return WinderPositioningStatus.NotInitialized;
    }

    // extendedStop = true for wide stops
    private double CalcShiftedSyncPos(double pos, bool extendedStop)
    {
      // Moves a position back by the area or single stop offset; for example, with an area offset
      // of 30 units, 1000 becomes 970. This is the inverse of CalcShiftedDefStopPos.
      if (extendedStop)
	{
	  return pos - areaStopOffset;
	}
      else
	{
	  return pos - singleStopOffset;
	}
    }

    // extendedStop = true for wide stops
    private double CalcShiftedDefStopPos(double pos, bool extendedStop)
    {
      // Pushes a defect position forward to where the winder should stop; for example, a single
      // offset of 20 turns 1000 into 1020.
      if (extendedStop)
	{
	  return pos + areaStopOffset;
	}
      else
	{
	  return pos + singleStopOffset;
	}
    }

    // last defect placed?
    public ReelWinderStatus ReelStatus
    {
      // Undefined until the first Sync after Load. Because && binds tighter than ||,
      // UseSlowdownDist is reported when there is no current defect, or when the current one is
      // the last and its shifted end is at or behind the position.
      get
      {
	ReelWinderStatus winderStat = ReelWinderStatus.Undefined;

	if (nextDefects == null || !posValidAfterFirstSync)
	  {
	    winderStat = ReelWinderStatus.Undefined;
	  }
	else
	  {
	    // slowdown distance works as expected when the current slowdown
	    // point is handled. If slowdown distance is too large, do not use it
	    double dumpPos;
	    IsRunning(out dumpPos);
	    if (nextDefects.Curr == null
		||
		CalcShiftedDefStopPos(nextDefects.Curr.PosEnd, nextDefects.Curr.IsExtended) <= dumpPos
		&&
		nextDefects.Next == null)
	      {
		winderStat = ReelWinderStatus.UseSlowdownDist;
	      }
	    else
	      {
		winderStat = ReelWinderStatus.SlowdownDistNotWorking;
	      }

	  }

	return winderStat;
      }
    }

    /// <summary>
    /// Gives access to the configuration loaded by the constructor.
    /// </summary>
    public Configuration Configuration
    {
      get { return _configuration; }
    }

    // static configuration stuff
    public static bool IsTwinCATAvailable(
      out string netId,
      out int netPort)
    {
      // Static check that loads its own configuration copy from the same directory; if loading
      // fails, it returns false with an empty net id and port 0.
      string configDirectory = new Uri(
	new Uri(System.Reflection.Assembly.GetEntryAssembly().Location),
	@"config").LocalPath;
      Configuration config = new Configuration(configDirectory);
      if (!(config != null && (config.LoadConfigFromFile() == true)))
	{
	  netId = "";
	  netPort = 0;
	  return false;
	}

      netId = config.ADSNetId;
      netPort = config.ADSPort;
      return WinderInterfaceControl.IsTwinCATAvailable(config.ADSNetId, config.ADSPort);
    }

    /// <summary>
    /// Releases the winder interface when one is connected; without a winder, nothing is held.
    /// </summary>
    public void Dispose()
    {
      if (winderCtrl != null)
	{
	  winderCtrl.Dispose();
	}
    }

    /// <summary>
    /// Passes the teach flag to the winder; without a winder, the call does nothing.
    /// </summary>
    public void Teach(
      bool teachFlag)
    {
      if (winderCtrl != null)
	{
	  winderCtrl.Teach(teachFlag);
	}
    }

    /// <summary>
    /// Throws before Load because unitFacTomm is not yet set. Without a winder, the reel is always
    /// reported as standing at the stored position.
    /// </summary>
    public bool IsRunning(
      out double currentPos)
    {
      if (!isReelLoaded)
	{
	  throw new PlaceModuleException("Reel info not ready");
	}

      if (winderCtrl != null)
	{
	  currentPos = winderCtrl.CurrentPos() / unitFacTomm;
	  return winderCtrl.Status != WinderInterfaceControl.WinderStatus.Stop;
	}
      else
	{
	  currentPos = currentPosNoWinderMode;
	  return false;
	}
    }

    /// <summary>
    /// Unlike the overload with a position, this one needs no loaded reel because it only reads the
    /// winder status.
    /// </summary>
    public bool IsRunning()
    {
      if (winderCtrl != null)
	{
	  return winderCtrl.Status != WinderInterfaceControl.WinderStatus.Stop;
	}
      else
	{
	  return false;
	}
    }

    /// <summary>
    /// Reads the winder position in mm and converts it to reel units; without a winder, it returns
    /// the stored position.
    /// </summary>
    public double CurrentSyncPos()
    {
      if (winderCtrl != null)
	{
	  return winderCtrl.CurrentPos() / unitFacTomm;
	}
      else
	return currentPosNoWinderMode;
    }

    /// <summary>
    /// Gives the current position shifted back by the current defect's stop offset, so it can be
    /// compared with unshifted defect positions.
    /// </summary>
    public double CurrentShiftedStopPos()
    {
      double currPos = CurrentSyncPos();
      if (nextDefects.Curr != null)
	{
	  return CalcShiftedSyncPos(currPos, nextDefects.Curr.IsExtended);
	}
      return currPos;
    }

    /// <summary>
    /// The distance is converted to mm and truncated; for example, 150.9 units at a factor of 1
    /// sends 150.
    /// </summary>
    public void SetSlowdownDist(
      double slowDownDist)
    {
      if (!isReelLoaded)
	{
	  throw new PlaceModuleException("Reel info not ready");
	}

      if (winderCtrl != null)
	{
	  winderCtrl.SetSlowdownDist((uint)(slowDownDist * unitFacTomm));
	}
    }

    // called cyclically
    public void Update()
    {
      // Runs four steps in order: advance the defect list past passed positions, re-place after a
      // slowdown whose stop point overshoots, re-place when the winder has already passed the
      // stored stop, and handle a fresh stop.
      if (winderCtrl != null)
	{
	  // get current positions
	  WinderInterfaceControl.WinderStatus winderStatus = winderCtrl.Status;
	  // Status and position are read once per cycle, so all four steps judge the same snapshot.
	  double currentPos = winderCtrl.CurrentPos() / unitFacTomm;

	  // move forward along defect structures, independent whether next defect must be stopped at
	  if (nextDefects != null)
	    {
	      // Records whether any defect was stepped over, so a Sync-mode cut can be ended at the
	      // area's end.
	      bool cutsAtEndReached = false;
	      // A defect counts as passed once the position exceeds its shifted end plus tolerance;
	      // for example, with an end of 1000, a single offset of 20 and a tolerance of 4, that is
	      // beyond 1024.
	      while (nextDefects.Curr != null
		     &&
		     currentPos > CalcShiftedDefStopPos(nextDefects.Curr.PosEnd, nextDefects.Curr.IsExtended)
		                  + toleranceDistUnit)
		{
		  cutsAtEndReached = true;

		  // Run-through is recorded only with valid positions and no active cut; otherwise the
		  // defect is just left behind.
		  if (posValidAfterFirstSync && !reelCutActive)
		    {
		      nextDefects.RanThroughCurrDefectPos();
		    }

		  // Stops when the list cannot step further, so a last position is never skipped twice.
		  if (!nextDefects.StepToNextPos())
		    break;
		}

	      // ActivateCut returns without ending the cut while the winder is still running, so the
	      // cut can stay active past this point.
	      if (cutsAtEndReached && reelCutActive
	          && _configuration.PlacementHowToHandleCutAreas
		     == CutAreaHandlingMode.Sync)
		{
	          ActivateCut(false);
		}
	    }

	  // only while running
	  if (winderCtrl.SlowdownSet())
	    {
	      // deceleration phase finished -> must be already at next place,
	      // else hole reel will get defected as it has to be stopped
	      if (!(nextPlacePos > winderCtrl.CurrentToStopPos() / unitFacTomm + toleranceDistUnit))
		{
		  // The winder's stop point lies at or beyond the stored stop plus tolerance, so that stop
		  // cannot be reached any more; the next stop beyond it is requested. The negated
		  // comparison is also true for the sentinel.
		  bool posAccept = new bool();
		  bool rc = placeNextDefPosAfter(nextPlacePos + toleranceDistUnit, out posAccept);
		  // A failed placement is an error only while the reel end has not been reached.
		  if (!rc && !endOfReelReached)
		    {
		      throw new PlaceModuleException("Winder was moved after place decision process");
		    }
		}
	      // Acknowledges the slowdown to the winder after it has been handled, whether or not a
	      // new stop was needed.
	      winderCtrl.DecStatusDone();
	    }

	  // not moved forward fast enough to pass at speed
	  if (currentPos > nextPlacePos + toleranceDistUnit && posValidAfterFirstSync
	      && !endOfReelReached)
	    {
	      // Covers a winder that passed the stored stop without slowing down; the next stop is
	      // placed beyond the current position.
	      bool posAccept = new bool();
	      bool rc = placeNextDefPosAfter(currentPos + toleranceDistUnit, out posAccept);
	      if (!rc && !endOfReelReached)
		{
		  throw new PlaceModuleException("Winder was moved after place decision process");
		}
	    }

	  // check actual stop completed
	  if (winderStatus == WinderInterfaceControl.WinderStatus.Stop
	      && lastStatus != WinderInterfaceControl.WinderStatus.Stop)
	    {
	      // A stop is matched against the current defect only after the first Sync, and only on
	      // the transition from running to Stop.
	      if (posValidAfterFirstSync && nextDefects != null)
		{
		  if (nextDefects.Curr != null)
		    {
		      // The start and end stop points of the current defect; they are equal for
		      // non-extended defects.
		      double expectedStartPos =
			CalcShiftedDefStopPos(nextDefects.Curr.Pos, nextDefects.Curr.IsExtended);
		      double expectedEndPos =
			CalcShiftedDefStopPos(nextDefects.Curr.PosEnd, nextDefects.Curr.IsExtended);
		      if (currentPos >= expectedStartPos - toleranceDistUnit
			  && currentPos <= expectedStartPos + toleranceDistUnit)
			{
			  // without extended stops, expectedStart=expectedEnd
			  bool emdStopPrev;
			  double correctSyncPos;
			  // Reports whether the list moved; if it returns a corrected sync position, the
			  // winder is resynced to it before any cut starts.
			  bool stoppedAtCurrePos =
			    nextDefects
			      .StoppedAtCurrDefectPos(out emdStopPrev, out correctSyncPos);
			  if (emdStopPrev)
			    {
			      Sync(correctSyncPos);
			    }

			  // Stopping at an area start begins the cut in Sync mode when area end stops are
			  // placed.
			  if (nextDefects.Curr.IsExtended && placeAreaEnd
			      && _configuration.PlacementHowToHandleCutAreas ==
			      CutAreaHandlingMode.Sync)
			    {
				ActivateCut(true);
			    }

			}
		      else if (currentPos >= expectedEndPos - toleranceDistUnit
			       && currentPos <= expectedEndPos + toleranceDistUnit)
			{
			  // end stop of area
			  if (nextDefects.Curr.IsExtended && reelCutActive
			      && _configuration.PlacementHowToHandleCutAreas ==
			      CutAreaHandlingMode.Sync)
			    {
				// Stopping at an area end closes the active cut in Sync mode.
				ActivateCut(false);
			    }
			}
		    }
		}

	    }

	  // Updated last, so the stop transition above fires only once per stop.
	  lastStatus = winderStatus;
	}
      else
	{
	  // no winder mode, i.e. non-productive, e.g. in DemoMode --> synthetic positioning
	  // stop at each defect
	  double currPos;
	  // No-winder mode reports "not running", so the list is only stepped when IsRunning reports
	  // motion.
	  if (IsRunning(out currPos))
	    {
	      if (nextDefects != null)
		{
		  while (nextDefects.Curr != null
			 &&
			 currPos > CalcShiftedDefStopPos(nextDefects.Curr.PosEnd, nextDefects.Curr.IsExtended)
			           + toleranceDistUnit)
		    {
		      if (!nextDefects.StepToNextPos())
			break;
		    }
		}
	    }
	}
    }

    /// <summary>
    /// Sets the winder to the given position, validates positions on the first call, and spools the
    /// defect list there. It then settles any pending async cut and, in place mode, places the next
    /// stop. It returns false when the winder refuses the position or the async cut is rejected.
    /// </summary>
    public bool Sync(
      double syncPos)
    {
      if (!isReelLoaded)
	{
	  throw new PlaceModuleException("Reel info not ready");
	}

      double currPosBefore;
      // The position before syncing is kept so that the distance moved since an async cut can be
      // measured.
      IsRunning(out currPosBefore);
 
      if (winderCtrl != null)
	{
	  // sync to positions in winder

	  if (!winderCtrl.SyncPos((int)(syncPos * unitFacTomm + 0.5)))
	    {
	      // A refused sync leaves the defect list and cut state untouched.
	      return false;
	    }
	}
      else
	{
	  // sync to positions in no winder mode
	  currentPosNoWinderMode = syncPos;
	}

      if (!posValidAfterFirstSync)
	{
	  if (lastStatus == WinderInterfaceControl.WinderStatus.Stop
	      && winderCtrl != null)
	    {
	      // On the first sync, lastStatus is taken from the winder in place mode, so the next
	      // Update judges stop transitions from the winder's real state.
	      if (winderCtrl.Mode == WinderControlMode.SlowdownDistPlace)
		{
		  // really standing
		  lastStatus = winderCtrl.Status;
		}
	    }
	  posValidAfterFirstSync = true;
	}

      // following code must not operate on currently defected reel positions 
      if (nextDefects != null)
	{
	  // spoolMoved and syncPosBefore come back from the list when it repositioned itself; Sync
	  // then reruns with that position.
	  bool spoolMoved = false; 
          double syncPosBefore;
	  double dumpPos;
	  bool running = IsRunning(out dumpPos);
	  // A false result means no position is left at or after the sync position.
	  bool toEnd = nextDefects.SpoolToPos(
	    CalcShiftedSyncPos(syncPos, false),
	    CalcShiftedSyncPos(syncPos, true),
	    toleranceDistUnit,
	    running,
	    out spoolMoved,
	    out syncPosBefore);

	  if (asyncCut)
	    {
	      // InsertAsyncCut stored a cut start here and cleared position validity, so this Sync
	      // settles it.
	      if (cutPosition > InvalidPosConst)
		{
		  bool cutaccepted = false;
		  // The cut is accepted only if the new position lies beyond the cut plus the free offset,
		  // has moved by more than the tolerance, and the cut end stays below it plus tolerance.
		  // For example, with a cut at 1000, previous position 1010, sync at 1050, free offset 10
		  // and tolerance 4, the range 1000 to 1040 is passed.
		  if (syncPos - freeCutOffset > cutPosition)
		    if (syncPos - currPosBefore > toleranceDistUnit) 	
		     if (cutPosition + (syncPos - currPosBefore) < syncPos + toleranceDistUnit)
		       cutaccepted = nextDefects.CutBeforeCurrent(
		            false,
			    cutPosition,
			    cutPosition + (syncPos - currPosBefore));

		  // The pending cut is cleared either way; a rejected cut returns false before any
		  // placement.
		  cutPosition = InvalidPosConst;
		  if (!cutaccepted)
		    return false;
		}
	    }

	  if (spoolMoved)
	    {
	      // The list moved to another position, so the winder is resynced there and the rest of
	      // this call is skipped.
	      return Sync(syncPosBefore);
	    }

	  if (!toEnd)
	    {
	      // With no position left, the stored stop is withdrawn and Update stops asking for new
	      // ones.
	      endOfReelReached = true;
	      clearNextPlace();
	    }
	  else
	    {
	      if (winderCtrl != null)
		{
		  // Placement happens only in place mode; in visualisation mode, Sync ends after spooling.
		  if (winderCtrl.Mode == WinderControlMode.SlowdownDistPlace)
		    {

		      // forwards placement only
		      bool placedAll = false;
		      bool rc;
		      int loopCounter = 0;
		      // Tries the current defect, then the next position, and steps the list when both are
		      // refused. It repeats until placeDef reports acceptance through its out flag or no
		      // position remains.
		      while (nextDefects.Curr != null && !placedAll)
			{
			  rc = placeDef(nextDefects.Curr, out placedAll);
			  if (!rc)
			    {
			      // move forward
			      if (nextDefects.NextPos != null)
				{
				  rc = placeDef(nextDefects.NextPos, out placedAll);
				  if (!rc)
				    {
				      nextDefects.StepToNextPos();
				    }
				}
			      else
				{
				  // but no more positions
				  endOfReelReached = true;
				  clearNextPlace();
				  break;
				}
			    }

			  if (!placedAll)
			    {
			      // emergency loop breaker
			      DoEventsMimic.DoEvents();
			      loopCounter++;
			      if (loopCounter > 100000)
				{
				  throw new PlaceModuleException(
								  "PlaceControl::Sync: Potential endless loop with " +
								  loopCounter.ToString() +
								  " loop counts");
				}
			    }
			}

		      // An unaccepted placement still counts as success when the reel end was reached.
		      if (!placedAll)
			{
			  return endOfReelReached;
			}
		      else
			{
			  return true;
			}
		    }
		}
	    }
	}

      return true;
    }

    // called after defect handling when hmiDefectId is skipped
    public bool Skip(
      string hmiDefectId)
    {
      // Every "not placed" case returns false without touching the list.
      if (nextDefects == null)
	{
	  return false; // not placed
	}

      // get internal id
      string defectId = DefVisInfoIdGenerator.InternalFromFullHMIVisId(hmiDefectId);
      if (defectId == null)
	{
	  return false; // not valid
	}

      // check position
      int skippedPos = nextDefects.DefectPos(defectId);
      if (skippedPos < 0) // pos invald
	{
	  return false; // not placed
	}

      int currDefAreaNb = InvalidAreaNbConst;
      if (nextDefects.Curr != null)
	{
	  currDefAreaNb = nextDefects.Curr.PosAreaNb;
	}
      else
	{
	  // nothing to do, end of reel
	  return false; // not placed
	}

      // Area numbers increase along the reel; for example, with the current area at 5, skipping
      // area 3 throws.
      if (skippedPos < currDefAreaNb)
	{
	  throw new PlaceModuleException(
					  "PlaceControl::Skip: defect to be skipped ahead of current position");
	}

      // With the current area at 5 and the stored stop at 8, skipping area 6 only clears the
      // defect. Skipping area 8 takes the branch below, and area 10 is just skipped.
      if (skippedPos < nextPlaceDefAreaNb)
	{
	  // defect at position behind winder code is only cleared
	  nextDefects.SkipDefect(defectId, true, false);
	}
      else if (skippedPos == nextPlaceDefAreaNb)
	{
	  // position of last placed position
	  DefectLocalisation skipped = nextDefects.DefectAtOffsetFrom(defectId, 0);
	  // The defect itself and the one after it decide whether the stored stop remains valid for
	  // another defect at the same area.
	  DefectLocalisation nextDef = nextDefects.DefectAtOffsetFrom(defectId, 1);
	  if ((skipped != null && skipped.PosAreaNb == skippedPos)
	      || (nextDef != null && nextDef.PosAreaNb == skippedPos))
	    {
	      // skip currently handled defect or stop at next position, then stop at other not handled
	      nextDefects.SkipDefect(defectId, true, false);
	    }
	  else
	    {
	      // place stop at next different position
	      bool placed;
	      bool posAccept = false;
	      // If no defect follows, the reel end is marked and nothing can be placed.
	      if (nextDef != null)
		{
		  placed = placeDef(nextDef, out posAccept);
		}
	      else
		{
		  clearNextPlace();
		  endOfReelReached = true;
		  placed = false;
		  posAccept = false;
		}
	      // If the stop at the next position could not be placed, the defect stays unskipped and
	      // false is returned.
	      if (!placed)
		{
		  return false;
		}

	      if (posAccept)
		{
		  // defect to be skipped ahead of stop
		  nextDefects.SkipDefect(defectId, true, false);
		}
	      else
		{
		  nextDefects.SkipDefect(defectId, true, false);
		}
	    }
	}
      else
	{
	  nextDefects.SkipDefect(defectId, true, false);
	}

      return true;
    }

    // returns e.g. list of one following defect, if no area related stop
    public Dictionary<string, List<DefectVisInfo> > GetNextDefects()
    {
      // The position read requires a loaded reel, since IsRunning throws otherwise.
      double currentPos;
      IsRunning(out currentPos);

      if (nextDefects != null)
	{
	  Dictionary<string, List<DefectVisInfo> > nextinfo = nextDefects.GetNextDefects();

	  Dictionary<string, List<DefectVisInfo> > dispinfo =
	    new Dictionary<string, List<DefectVisInfo> >();

	  List<DefectVisInfo> visdef = null;

	  // Each entry is filtered separately and re-keyed with the number of defects it keeps.
	  foreach (KeyValuePair<string, List<DefectVisInfo> > kvp in nextinfo)
	    {
	      visdef = new List<DefectVisInfo>();
	      for (int idx = 0; idx < kvp.Value.Count; idx++)
		{
		  DefectVisInfo defect = kvp.Value[idx];
		  // always keep very short extended defect, but if more than one, use only the last one
		  if (CalcShiftedSyncPos(currentPos, ( (defect.AbsEnd - defect.AbsStart > toleranceDistUnit) ? true : false)) < defect.AbsEnd
		      || (visdef.Count == 0 && idx == kvp.Value.Count - 1))
		    {
		      visdef.Add(defect);
		    }
		}
	      // attach number of labels to extended defects
	      dispinfo.Add(DefVisInfoIdGenerator.FullHMIVisId(kvp.Key, visdef.Count.ToString()), visdef);
	    }
	  return dispinfo;
	}

      // Without a defect list the result is null, not an empty dictionary.
      return null;
    }

    /// <summary>
    /// Forwards to the defect list; null without one.
    /// </summary>
    public List<List<DefectGroupInfo> > GetDefectGroupsAffectedByNextDefects()
    {
      if (nextDefects != null)
	{
	  return nextDefects.GetDefectGroupsAffectedByNextDefects();
	}
      return null;
    }

    /// <summary>
    /// Forwards to the defect list; null without one.
    /// </summary>
    public List<List<DefectGroupInfo> > GetDefectGroupsHandled()
    {
      if (nextDefects != null)
	{
	  return nextDefects.GetDefectGroupsHandled();
	}
      return null;
    }

    /// <summary>
    /// Reports only cuts started by ActivateCut(true); a pending async cut does not count.
    /// </summary>
    public bool CutActive()
    {
      return reelCutActive;
    }

    /// <summary>
    /// Returns the sentinel unless a cut is active, even when an async cut is pending.
    /// </summary>
    public double CutPosition()
    {
      if (reelCutActive)
	{
	  return cutPosition;
	}
      return InvalidPosConst;
    }

    /// <summary>
    /// Records an async cut only when async cuts are on, positions are valid, the winder stands,
    /// and no cut is active or pending. The stored start is the position minus the free cut offset;
    /// positions stay invalid until the next Sync evaluates the cut.
    /// </summary>
    public bool InsertAsyncCut()
    {
      double dontcare;
      if (asyncCut && posValidAfterFirstSync && !IsRunning(out dontcare)
	  && !reelCutActive && cutPosition <= InvalidPosConst)
	{
	  if (nextDefects != null)
	    {
	      cutPosition = dontcare - freeCutOffset;
	      posValidAfterFirstSync = false;
	    }
	  return true;
	}
      return false;
    }

    /// <summary>
    /// Throws when the cut is already in the requested state and returns false while not synced or
    /// running. Activation stores the start and returns false. Deactivation returns whether the
    /// defect list accepted the cut range.
    /// </summary>
    public bool ActivateCut(bool activateFlag)
    {
      if (reelCutActive == activateFlag)
	{
	  throw new PlaceModuleException(
					  "PlaceControl::ActivateCut: cut already in mode " +
					  reelCutActive.ToString() + " as requested by " +
					  activateFlag.ToString());
	}
      double dontcare;
      if (!posValidAfterFirstSync || IsRunning(out dontcare))
	{
	  return false;
	}

      bool handleAtAreaStop = false;
      // Sync and AsyncBeforeCut cut at area stops and use the area stop offset; other modes use
      // the free cut offset.
      if (_configuration.PlacementHowToHandleCutAreas ==
	  CutAreaHandlingMode.Sync
	  || _configuration.PlacementHowToHandleCutAreas
	  == CutAreaHandlingMode.AsyncBeforeCut)
	{
	  handleAtAreaStop = true;
	}

      double offset = 0.0;
      if (handleAtAreaStop)
	{
	  offset = -areaStopOffset;
	}
      else
	{
	  offset -= freeCutOffset;
	}

      bool accept = false;

      if (nextDefects != null)
	{
	  if (activateFlag)
	    {
	      // For example, standing at 1030 with an area offset of 30 starts the cut at 1000.
	      cutPosition = dontcare + offset;
	    }
	  else
	    {
	      // The cut is passed on only if the winder moved beyond the start plus tolerance; for
	      // example, stopping at 1100 sends the range 1000 to 1070.
	      if (dontcare > cutPosition + toleranceDistUnit)
		{
		  accept = nextDefects.CutBeforeCurrent(handleAtAreaStop, cutPosition, dontcare + offset);
		}
	      cutPosition = InvalidPosConst;
	    }
	  // Without a defect list, neither the cut state nor cutPosition changes.
	  reelCutActive = activateFlag;
	}
      return accept;
    }

    // places defects on winder and takes them from nextDefects struct
    private bool placeNextDefPosAfter(
      double posAfter,
      out bool posAccepted)
    {
      // First places a pending area end stop if it lies beyond posAfter. Otherwise it places the
      // first defect, from the current one on, whose shifted start lies beyond posAfter. It
      // returns false and marks the reel end when none can be placed.
      posAccepted = false;

      // ensure to place extended stops when already placed defects were handled
      if (defectJustPlaced != null)
	{
	  // An end stop is placed only for extended defects decided as Handle, and only when area end
	  // stops are enabled.
	  if (defectJustPlaced.IsExtended && placeAreaEnd)
	    {
	      if (defectJustPlaced.PlaceStatus == PlaceDecision.Handle)
		{
		  if (CalcShiftedDefStopPos(defectJustPlaced.PosEnd, defectJustPlaced.IsExtended) > posAfter)
		    {
		      bool rc = placeAndStoreNextPos(
			CalcShiftedDefStopPos(defectJustPlaced.PosEnd, defectJustPlaced.IsExtended),
			defectJustPlaced.PosEndAreaNb,
			null,
		        PlaceOnStackType.Normal,
			placeAreaMacuEnd,
			out posAccepted);

		      // The pending end stop is consumed even when placement fails, so the search below
		      // follows.
		      defectJustPlaced = null;
		      if (rc)
			{
			  return true;
			}
		    }
		}
	    }
	}

      defectJustPlaced = null;

      posAccepted = false;

      if (nextDefects != null)
	{
	  int offsetIntoFuture = 0;
	  // Skips defects whose shifted start is at or behind posAfter, since the winder cannot stop
	  // there any more.
	  DefectLocalisation defloc = nextDefects.DefectAtOffsetFromCurr(offsetIntoFuture);
	  while (defloc != null &&
	         CalcShiftedDefStopPos(defloc.Pos, defloc.IsExtended) <= posAfter)
	    {
	      offsetIntoFuture++;
	      defloc = nextDefects.DefectAtOffsetFromCurr(offsetIntoFuture);
	    }

	  bool placedOne = false;

	  // Later defects are tried in turn until placeDef accepts one.
	  while (defloc != null && !placedOne)
	    {
	      placedOne = placeDef(defloc, out posAccepted);
	      if (!placedOne)
		{
		  offsetIntoFuture++;
		  defloc = nextDefects.DefectAtOffsetFromCurr(offsetIntoFuture);
		}
	    }

	  // Reaching the list end without placing marks the reel end and withdraws the stored stop.
	  if (defloc == null)
	    {
	      // no place success, but probably end of reel reached
	      endOfReelReached = true;
	      clearNextPlace();
	      return false;
	    }
	  return true;
	}

      // no list = no defect
      return false;
    }

    // clears last required place info
    private void clearNextPlace()
    {
      // In place mode, the winder is sent position 0 with no lanes; the stored position and area
      // are reset in every mode.
      if (winderCtrl != null)
	{
	  if (winderCtrl.Mode == WinderControlMode.SlowdownDistPlace)
	    {
	      bool rc = winderCtrl.NextPos(
		0,
		null,
		PlaceOnStackType.Normal,
	        false);
	    }
	}
      nextPlacePos = InvalidPosConst;
      nextPlaceDefAreaNb = InvalidAreaNbConst;
    }

    /// <summary>
    /// Position 0 is the value clearNextPlace sends to the winder.
    /// </summary>
    private bool IsClearedPos(double pos)
    {
      return pos == 0.0;
    }

    /// <summary>
    /// Stores the position and area only when placeNextPos returns true. posAccepted carries the
    /// winder's own answer, so a stop can be stored even when the winder declined it.
    /// </summary>
    private bool placeAndStoreNextPos(
      double pos,
      int posAreaNb,
      bool[] affectedLanes,
      PlaceOnStackType stackType,
      bool macuStop,
      out bool posAccepted)
    {
      bool accepted = false;

      accepted = placeNextPos(pos, affectedLanes, stackType, macuStop, out posAccepted);

      if (accepted)
	{
	  // place activity is asynchronous
	  // acceptance before place is ASSUMED implicitly given here
	  // rejects occur at Update()
	  nextPlacePos = pos;
	  nextPlaceDefAreaNb = posAreaNb;
	}

      return accepted;
    }

    // no store of last required place info is done
    private bool placeNextPos(
      double pos,
      bool[] affectedLanes,
      PlaceOnStackType stackType,
      bool macuStop,
      out bool posAccepted
      )
    {
      // Returns false before the first Sync. Without a winder, it returns true and reports
      // acceptance. With a winder, it sends only in place mode and only when the truncated mm
      // position is ahead of the winder by more than toleranceDistMM; for example, 600 units at
      // 0.5 is 300 mm, which is sent at 290 mm with a 5 mm tolerance.
      posAccepted = false;

      if (posValidAfterFirstSync)
	{
	  if (winderCtrl != null)
	    {
	      // only place in PlaceAtPos mode, not in other PlcCtrlMode
	      if (winderCtrl.Mode == WinderControlMode.SlowdownDistPlace)
		{
		  double syncposUnit = pos * unitFacTomm;

		  // check whether position is forward of current position (tolerance could be set very high)
		  if ((int)syncposUnit > winderCtrl.CurrentPos() + toleranceDistMM)
		    // use mm tolerance, because Dist could withdraw later
		    {
		      posAccepted = winderCtrl.NextPos(
			(int)syncposUnit,
			affectedLanes,
			stackType,
		        macuStop);

		      return true;
		    }
		}
	    }
	  else
	    {
	      posAccepted = true;
	      return true;
	    }
	}

      return false;
    }
  }
}
