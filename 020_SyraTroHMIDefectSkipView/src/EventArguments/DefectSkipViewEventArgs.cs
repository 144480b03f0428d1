using System;

namespace SyraTro.HMI.DefectSkipView.EventArguments
{
    /// <summary>
    /// The operator skipped the defect with this id.
    /// </summary>
    public class DefectSkippedEventArgs : EventArgs
    {
        public DefectSkippedEventArgs(string defectId)
        {
            DefectId = defectId;
        }

        public string DefectId { get; private set; }
    }

    /// <summary>
    /// The operator asked to synchronise on the defect image at this position.
    /// </summary>
    public class SyncDefectEventArgs : EventArgs
    {
        public SyncDefectEventArgs(double position)
        {
            Position = position;
        }

        public double Position { get; private set; }
    }
}
