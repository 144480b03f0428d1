namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Whether the reel list currently shows the current-job summary; the reel selection sets it
   /// and the screen's edit timer reads it.
   /// </summary>
   public static class CurrentJobSummaryAccess
   {
      public static bool IsChoosen { get; set; }
   }
}
