/*
 * Cut state of a lane. CutDisabled and CutUndefined equal CutNotEnabled and undef.
 */
namespace SyraTro.HMI.Utilities
{
   public enum LaneCutDescrition
   {
      CutEnabled,
      CutNotEnabled,
      undef,
      CutDisabled = CutNotEnabled,
      CutUndefined = undef
   }
}
