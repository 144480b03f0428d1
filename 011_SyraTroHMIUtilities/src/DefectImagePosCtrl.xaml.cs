using System.Windows;
using System.Windows.Controls;

namespace SyraTro.HMI.Utilities
{
   /// <summary>
   /// Shows where a defect lies within a range (for example a defect group from Start to End):
   /// a bar for the range with a marker at Pos, and the three values with their Unit below it.
   /// The values take effect with UpdateDisplay.
   /// </summary>
   public partial class DefectImagePosCtrl : UserControl
   {
      public DefectImagePosCtrl()
      {
         InitializeComponent();
         Unit = "";
      }

      public double Start { get; set; }
      public double End { get; set; }
      public double Pos { get; set; }
      public string Unit { get; set; }

      /// <summary>
      /// Redraws bar, marker and texts. An empty range (End not above Start) hides the marker;
      /// a Pos outside the range puts the marker at the nearer end.
      /// </summary>
      public void UpdateDisplay()
      {
         double width = CanvasBar.ActualWidth;
         double barTop = (CanvasBar.ActualHeight - RectRange.Height) / 2;
         RectRange.Width = width;
         Canvas.SetLeft(RectRange, 0);
         Canvas.SetTop(RectRange, barTop > 0 ? barTop : 0);

         string unit = string.IsNullOrEmpty(Unit) ? "" : " " + Unit;
         TextBlockStart.Text = Start.ToString("0.##") + unit;
         TextBlockEnd.Text = End.ToString("0.##") + unit;
         if (End > Start)
         {
            double rel = (Pos - Start) / (End - Start);
            if (rel < 0) rel = 0;
            if (rel > 1) rel = 1;
            RectPos.Height = CanvasBar.ActualHeight;
            Canvas.SetLeft(RectPos, rel * (width - RectPos.Width));
            Canvas.SetTop(RectPos, 0);
            RectPos.Visibility = Visibility.Visible;
            TextBlockPos.Text = Pos.ToString("0.##") + unit;
         }
         else
         {
            RectPos.Visibility = Visibility.Hidden;
            TextBlockPos.Text = "";
         }
      }

      private void DefectImagePosCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         UpdateDisplay();
      }
   }
}
