namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Role of a lane region across the web. undef marks an unclassified region.
   /// </summary>
   public enum Lanedescription
   {
      leftEdge,
      isLane,
      betweenArea,
      rightEdge,
      undef,
      // names the lane cut pattern dialog uses
      JOB_LANE = isLane,
      NO_LANE = betweenArea
   }
}
