/*
 * Holds one grid column's layout settings and the known column names, and saves or restores those
 * settings as a Field XML element. Setting ColName is the center of the class: it copies the name
 * into Caption and picks the ReadOnly, FormulaBase and ColFormat values for that name, following a
 * pattern in which plain names are shown as read-only and their "New" counterparts can be edited.
 * LoadXML writes Key, ColName, Visible, Width, ColFormat and Index as child elements, and
 * LoadObject reads them back in a fixed order through the same XML helper. Caption, ReadOnly and
 * FormulaBase are not written; they come back by setting ColName again.
 */
using System.Xml;

namespace MELDADEX.POP.BO
{
    /// <summary>
    /// One instance describes one column; its ReadOnly and FormulaBase flags are set only through
    /// the ColName setter.
    /// </summary>
    public class boLayoutField
    {
        /// <summary>
        /// Column name strings matched exactly by the ColName switch, so case, spacing and the
        /// "New" prefix must agree with the name being set.
        /// </summary>
        public const string cID = "ID";
        public const string cItemLookupCode = "Item Lookup Code";
        public const string cDescription = "Description";
        /// <summary>
        /// A "New ..." name is the editable counterpart of the plain name above it; in the switch
        /// most such names are writable, and their plain partners are read-only.
        /// </summary>
        public const string cNewDescription = "New Description";
        public const string cExtendedDescription = "Extended Description";
        public const string cNewExtendedDescription = "New Extended Description";
        public const string cItemType = "Item Type";


         
        /// <summary>
        /// The values differ in letter case ("Subdescription1" against "SubDescription2"), and the
        /// switch compares with case, so a name must match each constant's exact text.
        /// </summary>
        public const string cSubDescription1 = "Subdescription1";
        public const string cNewSubDescription1 = "New SubDescription1";
        public const string cSubDescription2 = "SubDescription2";
        public const string cNewSubDescription2 = "New SubDescription2";
        public const string cSubDescription3 = "SubDescription3";
        public const string cNewSubDescription3 = "New SubDescription3";


        /// <summary>
        /// Most price and cost names here are currency columns that formulas can use, as set in the
        /// ColName switch.
        /// </summary>
        public const string cPrice = "Price";
        public const string cNewPrice = "New Price";
        public const string cPriceA = "PriceA";
        public const string cNewPriceA = "New PriceA";
        public const string cPriceB = "PriceB";
        public const string cNewPriceB = "New PriceB";
        public const string cPriceC = "PriceC";
        public const string cNewPriceC= "New PriceC";
        public const string cDepartmentCode = "Department Code";
        public const string cDepartment = "Department";
        public const string cCategoryCode = "Category Code";
        public const string cCategory = "Category";
        public const string cReorderNumber = "Reorder Number";
        public const string cSupplierCost = "Supplier Cost";
        public const string cNewSupplierCost = "New Supplier Cost";
        public const string cPrimary = "Primary";
        public const string cSupplierID = "Supplier ID";
        public const string cSupplierCode = "SupplierCode";
        public const string cSupplierName = "SupplierName";
        public const string cContactName = "ContactName";
        public const string cAccountNumber = "AccountNumber";
        /// <summary>
        /// The margin names are percentage text such as "% Cost", and the switch gives them the
        /// "0.00" numeric format.
        /// </summary>
        public const string cMarginByCost = "% Cost";
        public const string cNewMarginByCost = "New % Cost";
        public const string cMarginByPrice = "% Price";
        public const string cNewMarginByPrice = "New % Price";
        public const string cMarginByCostSupplier = "% Cost-Supplier";
        public const string cNewMarginByCostSupplier = "New % Cost-Supplier";
        public const string cMarginByPriceSupplier = "% Price-Supplier";
        public const string cNewMarginByPriceSupplier = "New % Price-Supplier";
        public const string cCost = "Cost";
        public const string cNewCost = "New Cost";
        public const string cReplacementCost = "Replacement Cost";
        public const string cNewReplacementCost = "New Replacement Cost";
        public const string cMSRP = "MSRP";
        public const string cNewMSRP = "New MSRP";
        public const string cPriceLowerBound = "Price Lower Bound";
        public const string cNewPriceLowerBound = "New Price Lower Bound";
        public const string cPriceUpperBound= "Price Upper Bound";
        public const string cNewPriceUpperBound = "New Price Upper Bound";
        public const string cDepartmentID = "Department ID";
        public const string cCategoryID = "Category ID";
        public const string cRestockLevel= "Restock Level";
        public const string cNewRestockLevel= "New Restock Level";
        public const string cReorderPoint = "Reorder Point";
        public const string cNewReorderPoint = "New Reorder Point";
        public const string cNewReorderNumber = "New Reorder Number";
        /// <summary>
        /// The value is "SalePrice" while the new counterpart is "New Sales Price"; both appear in
        /// the switch under these exact texts.
        /// </summary>
        public const string cSalesPrice= "SalePrice";
        public const string cNewSalesPrice = "New Sales Price";
        public const string cSalesType = "Sales Type";
        public const string cNewSalesType = "New Sales Type";
        public const string cSaleStartDate = "SaleStartDate";
        public const string cNewSaleStartDate = "New Sale Start Date";
        public const string cSaleEndDate = "SaleEndDate";
        public const string cNewSaleEndDate = "New Sale End Date";
        public const string cSaleSchedule = "Sale Schedule";
        public const string cNewSaleSchedule = "New Sale Schedule";
        public const string cQuantity = "Quantity";
        /// <summary>
        /// From here on many values drop the space after "New" (for example "NewQuantity"), so a
        /// spaced spelling would not match.
        /// </summary>
        public const string cNewQuantity = "NewQuantity";
        public const string cReasonCode = "ReasonCode";
        public const string cReasonCodeString = "ReasonCodeString";
        public const string cItemTax = "ItemTax";
        public const string cNewItemTax = "NewItemTax";
        public const string cNewItemTaxCode = "NewItemTaxCode";
        public const string cNewDepartment = "NewDepartment";
        public const string cNewCategory = "NewCategory";
        public const string cNewDepartmentCode = "NewDepartmentCode";
        public const string cNewCategoryCode = "NewCategoryCode";
        public const string cBinLocation = "BinLocation";
        public const string cNewBinLocation = "NewBinLocation";
        public const string cBuydownPrice = "BuydownPrice";
        public const string cNewBuydownPrice = "NewBuydownPrice";
        public const string cBuydownQuantity = "BuydownQuantity";
        public const string cNewBuydownQuantity = "NewBuydownQuantity";
        public const string cActiveString = "ActiveString";
        public const string cInactiveString = "InactiveString";
        public const string cMayNotBePlacedOnPurchaseOrder = "MayNotBePlacedOnPurchaseOrder";
        public const string cNewMayNotBePlacedOnPurchaseOrder = "NewMayNotBePlacedOnPurchaseOrder";
        public const string cAcceptFoodStampsForItems = "AcceptFoodStampsForItems";
        public const string cNewAcceptFoodStampsForItems = "NewAcceptFoodStampsForItems";
        public const string cItemIsNotDiscountableAtPOS = "ItemIsNotDiscountableAtPOS";
        public const string cNewItemIsNotDiscountableAtPOS = "NewItemIsNotDiscountableAtPOS";
        public const string cQuantityEntryAtPOSNotAllowed = "QuantityEntryAtPOSNotAllowed";
        public const string cNewQuantityEntryAtPOSNotAllowed = "NewQuantityEntryAtPOSNotAllowed";
        public const string cPriceMustBeEnteredAtPOS = "PriceMustBeEnteredAtPOS";
        public const string cNewPriceMustBeEnteredAtPOS = "NewPriceMustBeEnteredAtPOS";
        public const string cItemIsTaxable = "ItemIsTaxable";
        public const string cNewItemIsTaxable = "NewItemIsTaxable";
        public const string cItemIsAvailableOnWebsite = "ItemIsAvailableOnWebsite";
        public const string cNewItemIsAvailableOnWebsite = "NewItemIsAvailableOnWebsite";
        public const string cQuantityDiscount = "QuantityDiscount";
        public const string cNewQuantityDiscount = "NewQuantityDiscount";
        public const string cNewQuantityDiscountID = "NewQuantityDiscountID";
        public const string cBlockSalesType = "BlockSalesType";
        public const string cBlockSalesTypeString = "BlockSalesTypeString";
        public const string cNewBlockSalesType = "NewBlockSalesType";
        public const string cNewBlockSalesTypeString = "NewBlockSalesTypeString";
        public const string cBlockSalesReason = "BlockSalesReason";
        public const string cNewBlockSalesReason = "NewBlockSalesReason";
        public const string cBlockSalesScheduleID= "BlockSalesScheduleID";
        public const string cNewBlockSalesScheduleID = "NewBlockSalesScheduleID";
        public const string cBlockSalesSchedule = "BlockSalesSchedule";
        public const string cNewBlockSalesSchedule = "NewBlockSalesSchedule";
        public const string cBlockSalesBeforeDate = "BlockSalesBeforeDate";
        public const string cNewBlockSalesBeforeDate= "NewBlockSalesBeforeDate";
        public const string cBlockSalesAfterDate = "BlockSalesAfterDate";
        public const string cNewBlockSalesAfterDate = "NewBlockSalesAfterDate";
        public const string cMinimumOrder = "MinimumOrder";
        public const string cNewMinimumOrder = "NewMinimumOrder";
        /// <summary>
        /// These values are spelled without spaces, so they differ from cSupplierCost ("Supplier
        /// Cost") and cReorderNumber ("Reorder Number") and match other case labels, if any.
        /// </summary>
        public const string cSupplierCostTask140 = "SupplierCost";
        public const string cNewSupplierCostTask140 = "NewSupplierCost";
        public const string cReorderNumberTask140 = "ReorderNumber";
		public const string cNewReorderNumberTask140 = "NewReorderNumber";

		public const string cMPQ = "MPQ";
		public const string cNewMPQ = "NewMPQ";

        public const string cTagAlongItemILC = "TagAlongItemILC";
        public const string cNewTagAlongItemILC= "NewTagAlongItemILC";
        public const string cTagAlongItem = "TagAlongItem";
        public const string cNewTagAlongItem = "NewTagAlongItem";
        public const string cTagAlongQuantity = "TagAlongQuantity";
        public const string cNewTagAlongQuantity = "NewTagAlongQuantity";
        public const string cParentItemILC = "ParentItemILC";
        public const string cNewParentItemILC = "NewParentItemILC";
        public const string cParentItem= "ParentItem";
        public const string cNewParentItem = "NewParentItem";
        public const string cParentQuantity = "ParentQuantity";
        public const string cNewParentQuantity = "NewParentQuantity";
        public const string cNewSupplierID = "NewSupplierID";
        public const string cNewSupplierCode = "NewSupplierCode";
        public const string cNewSupplierName = "NewSupplierName";
        public const string cNewIsSupplierPrimary = "NewIsSupplierPrimary";
        public const string cIsNewSupplier = "IsNewSupplier";
        public const string cBarcodeID = "BarcodeFormatID";
        public const string cNewBarcodeID = "NewBarcodeFormatID";
        public const string cBarcode = "BarcodeFormat";
        public const string cNewBarcode = "NewBarcodeFormat";
        public const string cUnitOfMeasure = "UnitOfMeasure";
        public const string cNewUnitOfMeasure = "NewUnitOfMeasure";
        public const string cItemMessage = "ItemMessage";
        public const string cNewItemMessage = "NewItemMessage";
        public const string cItemMessageID = "ItemMessageID";
        public const string cNewItemMessageID = "NewItemMessageID";
        public const string cCommissionMode = "CommissionMode";
        public const string cNewCommissionMode = "NewCommissionMode";
        public const string cCommissionModeName = "CommissionModeName";
        public const string cNewCommissionModeName = "NewCommissionModeName";
        /// <summary>
        /// The values of these four constants carry the "New" prefix even though their names do
        /// not.
        /// </summary>
        public const string cCommissionAmount = "NewCommissionAmount";
        public const string cCommissionPercentSale = "NewCommissionPercentSale";
        public const string cCommissionPercentProfit = "NewCommissionPercentProfit";
        public const string cCommissionMaximum = "NewCommissionMaximum";


  
        /// <summary>
        /// Same text as the private cKey used for the Key element in the XML.
        /// </summary>
        public const string KeyFieldName = "Key";
        /// <summary>
        /// Public names for caption and visibility; cVisible is the element name that LoadObject
        /// reads visibility from.
        /// </summary>
        public const string cCaption = "Caption";
        public const string cVisible = "Visible";

        /// <summary>
        /// Element names used when writing and reading a Field node.
        /// </summary>
        const string cLayout = "Layout";
        const string cField = "Field";
        const string cKey = "Key";
        const string cColName = "ColName";


        /// <summary>
        /// Has the same text as the public cVisible, so LoadXML writes the element that LoadObject
        /// later reads.
        /// </summary>
        const string cColVisible = "Visible";
        const string cWidth = "Width";
        const string cColFormat = "ColFormat";
        const string cIndex = "Index";

        /// <summary>
        /// Both start as empty strings in the constructor, so a new field has no column or key yet.
        /// </summary>
        string colName;
        string key;

        /// <summary>
        /// These two are set only inside the ColName setter; a name with no matching case leaves
        /// them as they were, which is false on a new object.
        /// </summary>
        bool readOnly;
        bool formulaBase;
        int width;
        /// <summary>
        /// Stays null until ColName matches a case, the property is set, or LoadObject reads a
        /// value.
        /// </summary>
        string colFormat;

        /// <summary>
        /// Visible and Index are stored in the XML; Caption is not, and ColName overwrites it each
        /// time it is set.
        /// </summary>
        public bool Visible;
        public string Caption;
        public int Index;

        /// <summary>
        /// Leaves width, Index and Visible at their defaults of 0 and false.
        /// </summary>
        public boLayoutField()
        {
            colName = "";
            key = "";
        }

        /// <summary>
        /// True for original-value columns that should not be edited; set by the ColName switch.
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
        }

        /// <summary>
        /// True for numeric columns that the switch marks as usable in formulas, such as prices,
        /// costs, margins and quantities.
        /// </summary>
        public bool FormulaBase
        {
            get { return formulaBase; }
        }

        public int Width {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// A format tag such as "Currency" or "0.00"; setting ColName replaces any value set here
        /// before, so set the format after the name.
        /// </summary>
        public string ColFormat
        {
            get { return colFormat; }
            set { colFormat = value; }
        }


        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// Setting a name has side effects: Caption becomes the same text, and a matching case sets
        /// readOnly, formulaBase and colFormat together.
        /// </summary>
        public string ColName
        {
            get { return colName; }
            set
            {

                colName = value;
                // Caption resets on every assignment, so a custom caption must be applied after
                // ColName is set.
                Caption = value;
                // Case labels must have distinct values or the code will not compile, so a new
                // constant that repeats an existing label's text cannot be added to the switch as
                // well.
                switch (colName)
                {
                    // Text and identifier columns: read-only, not usable in formulas, no format.
                    case cID:
                    case cItemLookupCode:  
                    case cDescription: 
                    case cExtendedDescription: 
                    case cItemType: 
                    case cSubDescription1: 
                    case cSubDescription2: 
                    case cSubDescription3: 
                    case cSalesType: 
                    case cItemTax:
                    case cBinLocation:
                        readOnly = true;
                        formulaBase = false;
                        colFormat = "";
                        break;
                    // Original money columns: read-only, usable in formulas, shown as currency.
                    case cPrice: 
                    case cPriceA: 
                    case cPriceB: 
                    case cPriceC: 
                    case cCost: 
                    case cReplacementCost: 
                    case cMSRP: 
                    case cPriceLowerBound: 
                    case cPriceUpperBound: 
                    case cSalesPrice:  
                    case cBuydownPrice:
                        readOnly = true;
                        formulaBase = true;
                        colFormat = "Currency";
                        break;
                    case cDepartmentID: 
                    case cDepartmentCode: 
                    case cDepartment:
                        readOnly = true;
                        formulaBase = false;
                        colFormat = "";
                        break;
                    case cCategoryID: 
                    case cCategoryCode: 
                    case cCategory:
                        readOnly = true;
                        formulaBase = false;
                        colFormat = "";
                        break;
                    case cReorderNumber: 
                        readOnly = true;
                        formulaBase = false;
                        colFormat = "";
                        break;
                    case cSupplierCost: 
                        readOnly = true;
                        formulaBase = true;
                        colFormat = "Currency";
                        break;
                    case cPrimary: 
                    case cSupplierID: 
                    case cSupplierCode: 
                    case cSupplierName: 
                    case cContactName: 
                    case cAccountNumber:
                        readOnly = true;
                        formulaBase = false;
                        colFormat = "";
                        break;
                    
                    // Original margin columns: read-only, usable in formulas, shown with two
                    // decimals.
                    case cMarginByCost: 
                    case cMarginByPrice: 
                    case cMarginByCostSupplier: 
                    case cMarginByPriceSupplier:
                        readOnly = true;
                        formulaBase = true;
                        colFormat = "0.00";
                        break;

                   
                    // Editable text or code columns for new values; they take no part in formulas
                    // and have no format.
                    case cNewSubDescription1:
                    case cNewSubDescription2:
                    case cNewSubDescription3:
                    case cNewSalesType:
                    case cNewDescription:
                    case cNewExtendedDescription: 
                    case cNewItemTax: 
                    case cNewItemTaxCode:
                    case cNewDepartment: 
                    case cNewDepartmentCode: 
                    case cNewCategory: 
                    case cNewCategoryCode: 
                    case cReasonCode: 
                    case cReasonCodeString:
                    case cNewBinLocation:
                    case cActiveString:
                    case cInactiveString:

                        readOnly = false;
                        formulaBase = false;
                        colFormat = "";
                        break;

                    // Editable new money columns. "NewSupplierCost" (cNewSupplierCostTask140) is
                    // here, while "New Supplier Cost" gets the same settings in its own case
                    // below.
                    case cNewPrice: 
                    case cNewPriceA: 
                    case cNewPriceB: 
                    case cNewPriceC: 
                    case cNewCost: 
                    case cNewReplacementCost: 
                    case cNewMSRP:
                    case cNewPriceLowerBound: 
                    case cNewPriceUpperBound: 
                    case cNewSalesPrice:
                    case cNewBuydownPrice:
                    case cNewSupplierCostTask140:

                        readOnly = false;
                        formulaBase = true;
                        colFormat = "Currency";
                        break;

                    // Original quantity and level columns: read-only and usable in formulas, but
                    // with no currency format.
                    case cRestockLevel: 
                    case cReorderPoint: 
                    case cQuantity: 
                    case cBuydownQuantity:
                        readOnly = true;
                        formulaBase = true;
                        colFormat = "";
                        break;

                    // Editable new quantity columns usable in formulas. The label is "New Reorder
                    // Number", so "NewReorderNumber" does not land in this case.
                    case cNewRestockLevel: 
                    case cNewReorderPoint: 
                    case cNewReorderNumber: 
                    case cNewQuantity:
                    case cNewBuydownQuantity:
                        readOnly = false; 
                        formulaBase = true; 
                        colFormat = "";
                        break;

                    // Same settings as the editable money group above, under the spaced name "New
                    // Supplier Cost".
                    case cNewSupplierCost:
                        readOnly = false;
                        formulaBase = true;
                        colFormat = "Currency";
                        break;



                    // Editable new margin columns, usable in formulas, with two decimals.
                    case cNewMarginByCost: 
                    case cNewMarginByPrice: 
                    case cNewMarginByCostSupplier: 
                    case cNewMarginByPriceSupplier:
                        readOnly = false;
                        formulaBase = true;
                        colFormat = "0.00";
                        break;
                }

            }
        }


        /// <summary>
        /// Despite its name, this builds XML from the object: it returns a new Field node with one
        /// child element per saved setting, for the caller to attach.
        /// </summary>
        public System.Xml.XmlNode LoadXML(XML objXML)
        {

            // The node is created by the XML helper; the children below are added to it in the
            // order Key, ColName, Visible, Width, ColFormat, Index.
            System.Xml.XmlNode root = objXML.Node(cField);

            objXML.AddChildNode(root, objXML.Element(cKey, key));
            objXML.AddChildNode(root, objXML.Element(cColName, colName));
            // Convert.ToString on a bool gives "True" or "False", which LoadObject reads back with
            // XMLBoolean.
            objXML.AddChildNode(root, objXML.Element(cColVisible, System.Convert.ToString(this.Visible)));
            objXML.AddChildNode(root, objXML.Element(cWidth, System.Convert.ToString(this.width)));
            objXML.AddChildNode(root, objXML.Element(cColFormat, this.colFormat));
            // Index is written as text, for example 3 becomes "3", and read back with XMLInt.
            objXML.AddChildNode(root, objXML.Element(cIndex, System.Convert.ToString(this.Index)));
            return root;
        }

        /// <summary>
        /// Fills this object from a Field node, in the form LoadXML writes, and reports success.
        /// </summary>
        public bool LoadObject(XML objXML, XmlNode objxmlNode)
        {
            bool r = false;

            // Key goes straight into the field, with no side effects.
            key = objXML.XMLString(objxmlNode, cKey);
            // Uses the property, not the field, so Caption, readOnly, formulaBase and a default
            // colFormat are set again from the saved column name.
            this.ColName = objXML.XMLString(objxmlNode, cColName);
            this.Visible = objXML.XMLBoolean(objxmlNode, cVisible);
            width = objXML.XMLInt(objxmlNode, cWidth);
            // This must follow the ColName assignment: the setter would otherwise replace the
            // saved format with the default for that name, for example turning a saved "0.00" on a
            // price column back into "Currency".
            this.colFormat = objXML.XMLString(objxmlNode, cColFormat);
            this.Index = objXML.XMLInt(objxmlNode, cIndex);
            // The result is set to true only after every read returns; if a helper call throws,
            // nothing is returned.
            r = true;
            return r;
        }
    }
}
