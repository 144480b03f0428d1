using System.Collections.Generic;

namespace SyraTro.Reel
{
    /// <summary>
    /// Compare method for defect types positions
    /// </summary>
    public class DefectTypePosComparer : IComparer<DefectTypePos>
    {

        #region constructors

        public DefectTypePosComparer()
        {
        } // DefectTypePos()

        #endregion constructors

        /// <summary>
        /// Orders by start position only, ascending. Equal starts give 0, so their relative order
        /// after an unstable sort such as List.Sort is not fixed.
        /// </summary>
        public int Compare(DefectTypePos pos1, DefectTypePos pos2)
        {
            double eval1 = pos1.StartPos;
            double eval2 = pos2.StartPos;
            if (eval1 < eval2)
            {
                return -1;
            } // if (eval1 < eval2)
            else
            {
                if (eval1 > eval2)
                {
                    return 1;
                } // if (eval1 > eval2)
                else
                {
                    return 0;
                } // else of if (eval1 > eval2)
            } // else of if (eval1 < eval2)
        } // public int Compare()

    } // public class DefectTypePosComparer : IComparer<DefectTypePos>
} // namespace SyraTro.Reel
