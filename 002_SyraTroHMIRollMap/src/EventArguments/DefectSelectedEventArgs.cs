/*
 * Event arguments that pair the inspection module a selection came from with that selection's
 * defect data. Both values are set once, in the constructor.
 */
using SyraTro.Reel;
using System.Collections.Generic;

namespace SyraTro.HMI.RollMap.EventArguments
{
    public class DefectSelectedEventArgs : System.EventArgs
    {
        #region Constructor

        public DefectSelectedEventArgs(InspectionModules dataType, List<object> defectData)
        {
            DataType = dataType;
            DefectData = defectData;
        }

        #endregion

        #region Public Properties

        public InspectionModules DataType { get; private set; }
        /// <summary>
        /// Elements are untyped objects, so handlers must cast them.
        /// </summary>
        public List<object> DefectData { get; private set; }
        #endregion
    }
}
