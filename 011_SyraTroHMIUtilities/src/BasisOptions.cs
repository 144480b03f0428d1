namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Basic display options shared by the controls.
   /// </summary>
   public static class BasisOptions
   {
      /// <summary>
      /// Set when the web runs turned (lanes listed from the last one down); new cut-pattern
      /// editors start with this orientation.
      /// </summary>
      public static bool Verp2IstChecked { get; set; }
   }
}
