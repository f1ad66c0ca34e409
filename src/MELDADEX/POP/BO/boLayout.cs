/*
 * Keeps the ordered list of grid column layouts for the session's user. The two-argument
 * constructor reads the saved layout XML through the business rule's data access, and
 * LoadXMLLayout turns it into boLayoutField objects. LayoutToXML writes the list back in the same
 * Layout/Fields shape. When no saved layout exists, LoadDefaultLayout can build the list from the
 * columns of the dataset's first table instead. Each load replaces the whole list, so LayoutFields
 * reflects only the most recent one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.POP.Common;
using System.Data.SqlClient;
using MELDADEX.POP.BO;

namespace MELDADEX.POP.BO
{
    public class boLayout
    {
        private XML mXML;
        private boLayoutField mLayoutField;
        private boLayoutFields mLayoutFields;
        private BusinessRule mBR;
        private DataSet mDataset;

        #region Property Names
        /// <summary>
        /// Element names of the layout document: the root element, and its single child that holds
        /// one node per column. LoadXMLLayout and LayoutToXML both depend on them.
        /// </summary>
        private const string PROPNAME_LAYOUTFIELDS = "Layout";
        private const string PROPNAME_LAYOUTFIELD = "Fields";

        private const string PROPNAME_KEY = "Key";
        private const string PROPNAME_COLNAME = "Visible";
        private const string PROPNAME_HEXCOLOR = "Width";
        private const string PROPNAME_ARGBCOLOR = "ColFormat";
        private const string PROPNAME_INDEX = "Index";
  
        #endregion

        public boLayout()
        {
            mXML = new XML();
        }

        /// <summary>
        /// Loads the stored layout at once, so br.Session must be a SessionRMS. The load result is
        /// not kept, and LayoutFields stays null when neither the user's nor the shared layout
        /// exists.
        /// </summary>
        public boLayout(DataSet ds , BusinessRule br)
            : this()
        {
            this.mDataset = ds;
            this.mBR = br;
            this.LoadlayoutFields();
        }

        public bool LoadlayoutFields()
        {
            string strFieldLayoutXML;
            SqlConnection cnn = new SqlConnection(((RMSPOP.Common.SessionRMS)this.mBR.Session).ConnectionString);

            strFieldLayoutXML = mBR.DbApp.DO.ItemUpdatewzd.GetLayoutField(cnn, ((RMSPOP.Common.SessionRMS)this.mBR.Session).UserID);

            // No layout is saved for this user, so fall back to the one stored under user ID 0 and
            // fail only if that is empty too.
            if (strFieldLayoutXML.Length == 0)
            {
                strFieldLayoutXML = mBR.DbApp.DO.ItemUpdatewzd.GetLayoutField(cnn, 0);
                if (strFieldLayoutXML.Length == 0)
                {
                    return false;
                }
                else
                {
                    this.LoadXMLLayout(strFieldLayoutXML);
                }
            }
            else
            {
                this.LoadXMLLayout(strFieldLayoutXML);
            }

            return true;
        }

        public boLayoutFields LayoutFields
        {
            get { return mLayoutFields; }
        }

        public boLayoutField LayoutField
        {
            get { return mLayoutField; }
        }

        public string LayoutToXML()
        {

            // Returns an empty string instead of throwing when building fails, for example when
            // nothing was loaded and mLayoutFields is null.
            String strXML = null;
            
            try
            {
                XmlNode Layout_Node;
                XmlNode Fields_Node;

                XML mXML = new XML();

                Layout_Node = mXML.CreateDocumentElement(PROPNAME_LAYOUTFIELDS);
                Fields_Node = mXML.AddChildNode(Layout_Node, PROPNAME_LAYOUTFIELD);

                // Each field builds its own node from this document, so it can be appended under
                // Fields in list order.
                foreach (boLayoutField obj in mLayoutFields)
                {
                    Fields_Node.AppendChild(obj.LoadXML(mXML));
                }

                strXML = mXML.XMLText;

            }
            catch (Exception)
            {
                strXML = "";
            }

            return strXML;
        }

        public bool LoadXMLLayout(string strxXml)
        {
            // The list is reset before the empty check, so an empty string leaves an empty list
            // and returns false.
            mLayoutFields = new boLayoutFields();

            if (strxXml.Length == 0)
            {
                return false;
            }

            XML layoutXML = new XML(strxXml);

            XmlNode rootNode;
            XmlNode gridLayoutNode;
    

            rootNode = layoutXML.DocumentElement;

            gridLayoutNode = rootNode.SelectSingleNode(PROPNAME_LAYOUTFIELD);

            if (mLayoutFields != null)
                mLayoutFields.RemoveAll();

            // Every child of Fields becomes one field, in document order; nodes are not filtered
            // by name.
            foreach (XmlNode node in gridLayoutNode)
            {
                boLayoutField field = new boLayoutField();
                field.LoadObject(layoutXML, node);
                mLayoutField = new boLayoutField();
                mLayoutFields.Add(field);
            }



            /*********** add the missing layout field ***************/
            if (mLayoutFields.Count == 61)
            {
                // A layout with exactly 61 saved fields gets SalePrice and New Sales Price
                // appended as hidden, zero-width columns with keys 61 and 62. Any other count is
                // left as is.
                boLayoutField missingfields = new boLayoutField() { Key = "61", ColName = "SalePrice", Visible = false, Width = 0, ColFormat = "", Index = 61 };
                boLayoutField missingfields1 = new boLayoutField() { Key = "62", ColName = "New Sales Price", Visible = false, Width = 0, ColFormat = "", Index = 62 };
                mLayoutFields.Add(missingfields);
                mLayoutFields.Add(missingfields1);
            }

            // Key and Index follow the current count. For example, 61 saved fields become 63
            // above, so NewBuydownPrice gets key "63", then NewBuydownQuantity "64" and
            // NewSupplierCost "65". If one is already present, the next one reuses the unchanged
            // count.
            boLayoutField newfields = new boLayoutField() { Key = mLayoutFields.Count.ToString(), ColName = "NewBuydownPrice", Visible = false, Width = 0, ColFormat = "", Index = mLayoutFields.Count };

            // A column already saved under the same ColName is not added again.
            if (mLayoutFields.Search(newfields.ColName) == null)
            {
                mLayoutFields.Add(newfields);
            }
   
            boLayoutField newfields1 = new boLayoutField() { Key = mLayoutFields.Count.ToString(), ColName = "NewBuydownQuantity", Visible = false, Width = 0, ColFormat = "", Index = mLayoutFields.Count };

            if (mLayoutFields.Search(newfields1.ColName) == null)
            {
                mLayoutFields.Add(newfields1);
            }

            boLayoutField newfields2 = new boLayoutField() { Key = mLayoutFields.Count.ToString(), ColName = "NewSupplierCost", Visible = false, Width = 0, ColFormat = "", Index = mLayoutFields.Count };

            if (mLayoutFields.Search(newfields2.ColName) == null)
            {
                mLayoutFields.Add(newfields2);
            }
          
            return true;
        }

        public bool LoadDefaultLayout()
        {
            int intCount = 1;
            // Needs the dataset passed to the two-argument constructor. Index starts at 1 and
            // follows column order, while Key, Visible and Width are not set here.
            DataTable tbl = this.mDataset.Tables[0];

            mLayoutFields = new boLayoutFields();

            foreach (DataColumn col in tbl.Columns)
            {
                mLayoutField = new boLayoutField();
                mLayoutField.ColName = col.ColumnName;
                mLayoutField.Index = intCount;
                mLayoutFields.Add(mLayoutField);

                intCount += 1;
            }

            return true;
        }

    }
}
