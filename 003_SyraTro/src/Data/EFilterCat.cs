using System.ComponentModel;

namespace SyraTro.Data
{
    /// <summary>
    /// Filter categories for the material list view. Each Description repeats the member name, so
    /// code that reads the attribute gets the same text as ToString().
    /// </summary>
    public enum EFilterCategory
    {
        [Description("Ordernumber")]
        Ordernumber,
        [Description("Ordername")]
        Ordername,
        [Description("Reel")]
        Reel,
        [Description("Customer")]
        Customer,
        [Description("Machine")]
        Machine,
        [Description("Operator")]
        Operator,
        [Description("Date")]
        Date,
        [Description("LastStepID")]
        LastStepID,
        [Description("CurrentOrder")]
        CurrentOrder,
        [Description("ReportsDone")]
        ReportsDone,
        /// <summary>
        /// Last member, so its value equals the count of real categories.
        /// </summary>
        [Description("undef")]
        undef
    }
    /// <summary>
    /// Tree view subset of the list categories; Reel, LastStepID, CurrentOrder and ReportsDone are
    /// absent, so numeric values differ between the two enums.
    /// </summary>
    public enum EFilterCategoryTreeView
    {
        [Description("Ordernumber")]
        Ordernumber,
        [Description("Ordername")]
        Ordername,
        [Description("Customer")]
        Customer,
        [Description("Machine")]
        Machine,
        [Description("Operator")]
        Operator,
        [Description("Date")]
        Date,
        [Description("undef")]
        undef
    }
}
