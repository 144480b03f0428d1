/*
 * Picks one of four keyboards, or undef. The extra names are aliases with the same underlying
 * values, so they compare equal, and one switch cannot list an alias and its target as separate
 * cases.
 */
namespace SyraTro.HMI.Utilities
{
   public enum InputMode
   {
      Numeric, NumericPassword, Alphanumeric, AlphanumericPassword, undef,
      // further names the callers use for the same four keyboards
      Double = Numeric, Numerical = Numeric, NUMERIC = Numeric, NotString = Numeric,
      Alpha = Alphanumeric, Keyboard = Alphanumeric, Text = Alphanumeric, String = Alphanumeric, Any = Alphanumeric,
      AlphaNumericAny = Alphanumeric, NumericAlpha = Alphanumeric, StringWithPeriods = Alphanumeric, MarkingPC = Alphanumeric, Pad = Alphanumeric,
      Password = AlphanumericPassword
   }
}
