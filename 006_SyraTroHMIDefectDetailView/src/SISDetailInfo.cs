/*
 * Holds one defect's images, flags, rating, colour values and time text, and orders instances by
 * Rating ascending so a sort puts the lowest ratings first.
 */
using System;
using System.Windows.Media.Imaging;
using ResourceData;

namespace SyraTro.HMI.DefectDetailView
{
    public class SISDetailInfo : IComparable
    {
        public SISDetailInfo()
        { }

        public BitmapSource DefectImage { get; set; }
        public BitmapSource RefImage { get; set; }

        public bool Turned { get; set; }

        public bool IsError { get; set; }

        public double Rating { get; set; }

        public ushort[] DefectVisColor { get; set; }

        public string Time { get; set; }

        public int CompareTo(object obj)
        {
            if (obj is SISDetailInfo)
            {
                SISDetailInfo otherInfo = (SISDetailInfo)obj;
                return Rating.CompareTo(otherInfo.Rating);
            }
            else
                return BlobReader.ReadInt32(1680);
        }
    }
}
