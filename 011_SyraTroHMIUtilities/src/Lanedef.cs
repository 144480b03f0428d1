using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// One region across the web (lane, edge or area between lanes) as the cut-pattern editor
   /// draws it: X1..X2 in real units, the line and touch image it was drawn with.
   /// </summary>
   public class Lanedef
   {
      public Lanedef() : this(Lanedescription.undef) { }
      public Lanedef(Lanedescription kindOfLane) : this("", 0, 0.0, 0.0, kindOfLane) { }
      public Lanedef(string id, int number, double x1, double x2, Lanedescription kindOfLane)
      {
         ID = id;
         Number = number;
         X1 = x1;
         X2 = x2;
         KindOfLane = kindOfLane;
         CutEnabled = LaneCutDescrition.CutDisabled;
      }
      public string ID { get; set; }
      public int Number { get; set; }
      public double X1 { get; set; }
      public double X2 { get; set; }
      public Lanedescription KindOfLane { get; set; }
      public LaneCutDescrition CutEnabled { get; set; }
      /// <summary>
      /// The line at X1 can be dragged unless it is the fixed outer border of a left edge; a
      /// region of undefined kind has no border to move.
      /// </summary>
      public bool LineMoveable
      {
         get { return KindOfLane != Lanedescription.leftEdge && KindOfLane != Lanedescription.undef; }
      }
      /// <summary>
      /// The lane number as label text; areas and edges (number 0) get none.
      /// </summary>
      public string sNumber
      {
         get { return Number > 0 ? Number.ToString() : ""; }
      }
      internal Line theLine;
      internal Image theImage;
   }

   /// <summary>
   /// The regions across the web in display order.
   /// </summary>
   public class Lanedefinition : List<Lanedef>
   {
   }
}
