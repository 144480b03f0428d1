using System;

namespace SyraTro.HMI.DefectDetailView.EventArguments
{
    /// <summary>
    /// Asks the host for the details of the defects with these indexes.
    /// </summary>
    public class RequestDefectInfosEventArgs : EventArgs
    {
        public RequestDefectInfosEventArgs(int[] defectIndex)
        {
            DefectIndex = defectIndex;
        }

        public int[] DefectIndex { get; private set; }
    }
}
