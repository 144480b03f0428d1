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
      undef
   }
}
