using System.Linq;

namespace SyraTro.Placement
{
  public partial class PlaceControl
  {
    // Hands one stop position to the winder: its shifted stop position, the lanes it lies on, the
    // stack its defect classes go to (Placement.xml Classes) and whether it is a waste area.
    // Skipped or handled stops are not placed.
    private bool placeDef(
      DefectLocalisation def,
      out bool posAccepted)
    {
      posAccepted = false;
      NextDefectInfo info = def as NextDefectInfo;
      if (def == null || info == null || info.IsSkipped || info.IsHandled)
	{
	  return false;
	}

      PlaceOnStackType stackType = PlaceOnStackType.Normal;
      foreach (DefectGroupInfo group in info.AffectedGroups.Where(g => g.DefectId != null || g.LaneId != null))
	{
	  string cls = nextDefects.Protocol.GetDefectGroupMajorityClass(group.GroupId);
	  if (_configuration.DefectClassesPlaceOnWastePos != null && _configuration.DefectClassesPlaceOnWastePos.Contains(cls))
	    stackType = PlaceOnStackType.Waste;
	  else if (stackType != PlaceOnStackType.Waste && _configuration.DefectClassesPlaceOnControlPos != null
		   && _configuration.DefectClassesPlaceOnControlPos.Contains(cls))
	    stackType = PlaceOnStackType.Control;
	}
      // Waste areas enter the groups by id alone (no defect, no lane).
      bool macuStop = info.AffectedGroups.Any(g => g.DefectId == null && g.LaneId == null);

      bool placed = placeAndStoreNextPos(
	CalcShiftedDefStopPos(def.Pos, def.IsExtended),
	def.PosAreaNb,
	nextDefects.AffectedLanes(def),
	stackType,
	macuStop ? placeAreaMacuStart : false,
	out posAccepted);
      if (placed)
	{
	  defectJustPlaced = new DefectPlaceProp(def.IsExtended, PlaceDecision.Handle, def.PosEnd, def.PosEndAreaNb);
	}
      return placed;
    }
  }
}
