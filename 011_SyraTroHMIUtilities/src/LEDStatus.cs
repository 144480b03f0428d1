namespace SyraTro.HMI.Utilities
{
  /// <summary>
  /// Status LED colours. None marks an LED with no colour shown.
  /// </summary>
  public enum LEDStatus
   {
      Green,
      Blue,
      Yellow,
      Red,
      None,
      blink,
      // names the title bar uses: a lit and a dark lamp
      on = Green,
      off = None
   }
}
