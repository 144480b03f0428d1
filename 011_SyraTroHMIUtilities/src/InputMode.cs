namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Keypad input modes. undef marks that no mode is set.
   /// </summary>
   public enum InputMode
   {
      Numeric, NumericPassword, Alphanumeric, AlphanumericPassword, undef
   }
}
