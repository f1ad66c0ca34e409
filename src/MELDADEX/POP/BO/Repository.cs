/*
 * Holds fixed English captions as public string constants for stock levels, ordering, costs, sales
 * periods and performance ratios. Because they are const, their text is compiled into each
 * assembly that references them, so a changed value only reaches those callers after they are
 * rebuilt.
 */
namespace MELDADEX.POP.BO
{
    public class Repository
    {

        public const string cAvailable = "Available";
        public const string cOnOrder = "On order";
        public const string cRestockLevel = "Restock level";
        public const string cReorderPoint = "Reorder point";
        public const string cMinimumOrder = "Minimum order";
        public const string cMPQ = "MPQ";
        public const string cSuggestedQty = "Suggested qty";
        public const string cCommitte = "Committed";
        public const string cCost = "Cost";
        public const string cLastCost = "Last cost";
        public const string cPrice = "Price";
        public const string cSupplier = "Supplier";
        /// <summary>
        /// Captions for this and last week, month and year.
        /// </summary>
        public const string cThisWeek = "This week";
        public const string cLastWeek = "Last week";
        public const string cThisMonth = "This month";
        public const string cLastMonth = "Last month";
        public const string cThisYear = "This year";
        public const string cLastYear = "Last year";
        public const string cQuantity = "Quantity";
        public const string cSales = "Sales";
        public const string cProfit = "Profit";
        /// <summary>
        /// Captions for purchase order number, date, ordered and received quantities.
        /// </summary>
        public const string cPONumber = "PO number";
        public const string cDatePlaced = "Date placed";
        public const string cQtyOrdered = "Qty ordered";
        public const string cQtyRecvd = "Qty received";
        /// <summary>
        /// Ratio captions; the value text is what callers get, whatever the constant's name
        /// suggests.
        /// </summary>
        public const string cProfitMargin = "Profit Margin";
        public const string cInvTurnsByCost = "Inv. Turns by Cost";
        public const string cInvTurnsByQty = "Inv. Tunrs by Qty.";
        public const string cGMROI = "GMRIO";

    }
}
