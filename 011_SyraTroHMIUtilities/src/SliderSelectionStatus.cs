/*
 * Which slider thumb is selected. Three aliases share the values of None, Lower and Upper.
 */
using System.Windows;
using System.Windows.Controls;
using SyraTro.HMI.Utilities.EventArguments;

namespace SyraTro.HMI.Utilities
{
   public enum SliderSelectionStatus
   {
      None,
      Lower,
      Upper,
      BOTH,
      NotSelected = None,
      LeftSelected = Lower,
      RightSelected = Upper
   }
}
