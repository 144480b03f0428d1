using System.Collections.Generic;

namespace SyraTro.Data
{

  /// <summary>
  /// Data that contains a Reel paths and the availability of the reel in directories
  /// </summary>
  public class AvailableData : Dictionary<string, AvailableOrderReelPathData>
  {

  }
}
