/*
 * Defines two filter category enums whose members each carry a Description attribute with the same
 * text as the member name. Neither enum sets explicit values, so each member's number is its
 * position counting from zero. Names shared by both enums therefore get different numbers in each.
 */
using System.ComponentModel;

namespace SyraTro.Data
{
    public enum EFilterCategory
    {
        // The selection list of 011 shows None up to (not including) EncoderReelNo, its index being the value.
        [Description("None")]
        None,
        [Description("ProductionOrder")]
        ProductionOrder,
        [Description("ProductionOrderId")]
        ProductionOrderId,
        [Description("CustomerOrder")]
        CustomerOrder,
        [Description("CustomerOrderId")]
        CustomerOrderId,
        [Description("ReelNo")]
        ReelNo,
        [Description("Product")]
        Product,
        [Description("CurrentJobSummary")]
        CurrentJobSummary,
        /// <summary>
        /// EncoderReelNo has value 8, so the selection list holds the eight entries 0 through 7.
        /// Inserting a member above here lengthens that list and shifts every later value.
        /// </summary>
        [Description("EncoderReelNo")]
        EncoderReelNo,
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
        // Categories named by the screen (007).
        [Description("CustomerReelId")]
        CustomerReelId,
        [Description("CustomerReelId1")]
        CustomerReelId1,
        [Description("CustomerReelId2")]
        CustomerReelId2,
        [Description("CustomerReelIdNr")]
        CustomerReelIdNr,
        [Description("CustomerOrderNr")]
        CustomerOrderNr,
        [Description("TyreNo")]
        TyreNo,
        [Description("INCOMING")]
        INCOMING,
        [Description("undef")]
        undef
    }
    public enum EFilterCategoryTreeView
    {
        // The tree view of 011 shows All up to ReelId, its index being the value.
        [Description("All")]
        All,
        [Description("ProductionDate")]
        ProductionDate,
        [Description("CustomerOrderNumber")]
        CustomerOrderNumber,
        [Description("InternalOrderNumber")]
        InternalOrderNumber,
        [Description("ProductionUnitId")]
        ProductionUnitId,
        /// <summary>
        /// ReelId is 5, so the tree view shows six entries, 0 through 5. Members added before it
        /// change what the view lists.
        /// </summary>
        [Description("ReelId")]
        ReelId,
        /// <summary>
        /// Ordernumber is 6 here but 9 in EFilterCategory, so values of the two enums can't be
        /// converted into each other by number.
        /// </summary>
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
