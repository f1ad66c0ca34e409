/*
 * Holds a store's point-of-purchase settings in memory and moves them between the database and the
 * rest of the program through a BusinessRule, whose session supplies the connection string and the
 * store. Option groups are stored as XML text. The Load methods read one row, parse the Options or
 * GlobalOptions child of its root and copy each named element into a private field behind a
 * property. The Save methods build the same shape and update the row, inserting one when the
 * update reports zero rows. Document numbering rests on five Mask objects: LoadMask fills them,
 * then SetMaskLength derives each prefix length, suffix length and SQL LIKE pattern, which
 * GetNewOrderNumber needs to find the highest existing number and step past it. GetNewMask and
 * GetNewMaskOrder expand two-letter mask tokens such as C1, SN or DA into text, and price rounding
 * lives in one RRound object fed by LoadRoundingOptions or LoadConfigurationOptionsBB.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using MELDADEX.RMSPOP.Forms;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.DB;
using MELDADEX.POP.DB;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Core.Shared;
using MELDADEX.APP.Core.Shared.Contracts;

namespace MELDADEX.POP.BO
{
	/// <summary>
	/// Created only inside its assembly, with a BusinessRule. Its Session is cast to SessionRMS
	/// wherever a connection string or the store is needed, and its DbApp.DO command objects
	/// perform the database reads and writes.
	/// </summary>
	public class Configuration
	{
		//============= masking related====================
		public enum enPrintOption
		{
			/// <summary>
			/// Values run 0, 1, 2 in this order; PrintOption holds the matching number as a plain
			/// int read from the Printoption element.
			/// </summary>
			DonotPrint=0,
			PrintAutomatially,
			PrintafterAsking
		}
		/// <summary>
		/// Six digit classes, so it matches the six characters written for a DA (ddMMyy) or TI
		/// (HHmmss) token; Getsqlmask uses it for both.
		/// </summary>
		const string strFourSNMask = "[0-9][0-9][0-9][0-9][0-9][0-9]";
		/// <summary>
		/// Three digit classes, matching the store ID that GetNewMaskOrder pads to three digits for
		/// an SI token.
		/// </summary>
		const string strThreeInvMask = "[0-9][0-9][0-9]";
		/// <summary>
		/// Eight digit classes, matching a sequence number written with the 00000000 format;
		/// GetNewOrderNumber also uses it in place of a bare % SQL format.
		/// </summary>
		const string strEightSNMask = "[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]";
		private const int m_intFalse = 0;
		const int intTrue = 1;
		#region Variables

		public string SoftwareCode;
		public string StoreSoftwareCode;
		public string HQSoftwareCode;
		public string RegistrationKey;
		public double Version;
		private string m_strQSRulesVersion;
		/// <summary>
		/// Set once by the constructor and used by the database and masking methods without a null
		/// check; only FindLength tests it for null.
		/// </summary>
		private BusinessRule b_r = null;
		public int StoreID = 0;
		public bool FlagIsHQ = false;
		public bool FlagIsHQControlled = false;
		public bool FlagIsDatabaseValid = false;
		/// <summary>
		/// Starts false and has no setter here; FlagTablesCreated only reports it.
		/// </summary>
		private bool flagTablesCreated = false;
		/// <summary>
		/// The five numbering masks. LoadMask fills them, SetMaskLength adds their derived lengths
		/// and LIKE pattern, SaveMask writes them back, and GetNewOrderNumber reads the one for the
		/// requested type.
		/// </summary>
		public Mask objMaskPurchase = new Mask();
		public Mask objMaskTransferIn = new Mask();
		public Mask objMaskTransferOut = new Mask();
		public Mask objMaskInvoice = new Mask();
		public Mask objMaskCredit = new Mask();
        /// <summary>
        /// Starts at -1 and keeps that value until LoadUnidoseConfigurationOptions finds a
        /// GlobalOptions node; it is saved as the BreakAwayItemReason element.
        /// </summary>
        private int m_intBreakAwayItemsReason = -1;
		#endregion

		#region Properties...


		#region Configuration Node
		
		/// <summary>
		/// Root element name written by the Save methods; the Load methods do not check it and go
		/// straight to a named child of whatever root the stored XML has.
		/// </summary>
		private const string m_Configuration = "Configuration";
			/// <summary>
			/// Child element that holds the unidose settings, kept apart from m_Options, which the
			/// other option groups use.
			/// </summary>
			private const string m_GlobalOptions = "GlobalOptions";
				
				private const string m_CreateTable = "CreateTables";
				private const string m_DropTable = "DropTables";
				private const string m_QSRulesVserion = "QSRulesVersion";
				
				// Serial Number
				private const string m_strEnableSerial = "EnableSerialNumber";
				private const string m_strAllowToChangedExpiryDates = "AllowExpiryDatesToChanged";
                /// <summary>
                /// EnableUnidose, BreakAwayItemReason and IncUdOnPOReceive are the three element
                /// names written and read by the unidose methods under GlobalOptions.
                /// </summary>
                private const string m_strEnableUnidose = "EnableUnidose";
                private const string m_strBreakAwayItemReason = "BreakAwayItemReason";

                // added to increase unidose quantity on PO receive
                private const string m_strIncreaseUnidoseQuantityOnPOReceive = "IncUdOnPOReceive";
				
			/// <summary>
			/// Child element under the root for the sell, credit, rounding and PO-to-invoice
			/// settings. The same text is also the column name read from each config row, including
			/// the unidose row.
			/// </summary>
			private const string m_Options = "Options";
			private const string m_CustomItems = "CustomItems";
				private const string m_OrderStatusCaptions = "OprderStatus";
			private const string m_CustomCaptions = "CustomCaptions";
				private const string m_Customer = "Customer";
				private const string m_Doctor = "Doctor";
					private const string m_RMSAccounts = "RMSAccounts";
			private const string m_CustomContacts = "CustomContacts";
				private const string m_Email = "Email";
				private const string m_Address = "Address";
				private const string m_PhoneNumbers = "PhoneNumbers";

				private const string m_AlwaysDisplayFindWindowForCustomers = "AlwaysDisplayFindWindowForCustomers";
				private const string m_AlwaysDisplayFindWindowForItems = "AlwaysDisplayFindWindowForItems";
		
		#endregion
		#region     **Option Node**
				//###############  CreditOption ##########
        private bool flagEnableRRBuyBack;
        public bool EnableRRBuyBack
        {
            get { return flagEnableRRBuyBack; }
            set { flagEnableRRBuyBack = value; }
        }
				/// <summary>
				/// Element names inside the Options node read by LoadConfigurationOptionsBB.
				/// Changing any text here changes which element is looked up, so stored XML using
				/// the old name would no longer be found.
				/// </summary>
				private const string m_strEnableRRBuyBack = "EnableRRBuyBack";
				private const string m_strTaxonReturn = "TaxonReturn";
				private const string m_strTaxonSell = "TaxonSell";
				private const string m_strMask = "Mask";
				private const string m_strMaskSeparator = "MaskSeparator";
				private const string m_strConstant1 = "Constant1";
				private const string m_strConstant2 = "Constant2";
				private const string m_strConstant3 = "Constant3";
				private const string m_strPrintoption = "Printoption";

				//#############  Rounding ###############
				private const string m_strRoundingData = "RoundingData";
				private const string m_strPromptForRet = "PromptForRet";
				private const string m_strReasonCodeID = "ReasonCodeID";
				private const string m_strReasonCode = "ReasonCode";
				
				
				private const string m_strDiscountReasonCode = "DiscountReasonCode";
				private const string m_strDiscounReasonCodeID = "DiscounReasonCodeID";
       
                private const string m_strActivateZeroedin = "ActivateZeroedin";
                private const string m_strCreditTenderTypeID = "CreditTenderTypeID";
                private const string m_strCreditTenderType = "CreditTenderType";
                private const string m_strGlobalVoucherItemID = "GlobalVoucherItemID";
                private const string m_strGlobalVoucherItem = "GlobalVoucherItem";
                private const string m_strIncludeTaxForGV = "IncludeTaxForGV";

                private const string m_strBuyingPriceAsSuggestedCP = "BuyingPriceAsSuggestedCP";

	      
                /// <summary>
                /// Sell-side element names read into the fields of the Credit Options region.
                /// </summary>
                private const string m_strCreditReasonCodeID = "CreditReasonCodeID";
                private const string m_strCreditReasonCode = "CreditReasonCode";
                private const string m_strDefaultResalePrice = "DefaultResalePrice";
                private const string m_strDefaultLabelFormat = "DefaultLabelFormat";
                private const string m_strAllowPriceChangesforSelling = "AllowPriceChangesforSelling";

				private int m_ReasonCodeID=0;
		
				private const string m_EnableAutoGenSN="EnableAutoGenSN";
				private const string m_AutoGenMask = "Mask";
                private const string m_AutoGenMaskSeparator = "MaskSeparator";
                private const string m_AutoGenConstant1 = "Constant1";
				private const string m_AutoGenConstant2 = "Constant2";

				private bool flagIncludeTaxForGV;
		// flag for the config options
        #endregion
		#region      **CustomItems Node**
				//######  OrderStatusCustions Option ########
				private string strReasonCode;
		
		#endregion
                         
				
				private int intDiscReasonCodeID=0;
				private string strDiscReasonCode;
                #region      **CustomContacts Node**
	#region   Credit Options
                
		


				private bool flagZeroedin;
				private string strCreditTenderType;
				private int intCreditTenderTypeID=0;

				private int intGlobalVoucherItemID=0;
				private string strGlobalVoucherItem;	

				private bool flagBuyingPrice;
				private int intCreditReasonCodeID=0;
				private string strCreditReasonCode; 
				private string strDefaultResalePrice;
				private string strDefaultLabelFormat;
                private bool flagAllowPriceChangesforSelling = false;
        #endregion
        private string strAutoGenMask;
		private string strAutoGenMaskSeparator;
		private string strAutoGenConstant1;
		private string strAutoGenConstant2;
 
		#endregion
	
        public int DiscountReasonCodeID
        {
            get { return intDiscReasonCodeID; }
            set { intDiscReasonCodeID = value; }
        }
        public string DiscountReasonCode
        {
            get { return strDiscReasonCode; }
            set { strDiscReasonCode = value; }
        }
        public int ReasonCodeID
        {
            get { return m_ReasonCodeID; }
            set { m_ReasonCodeID = value; }
        }
        public string QSRulesVserion
        {
            get { return m_strQSRulesVersion; }
        }

        public string ReasonCode
        {
            get { return strReasonCode; }
            set { strReasonCode = value; }
        }

        public bool FlagTablesCreated
        {
            get { return flagTablesCreated; }
        }
        public bool ActivateZeroedin
        {
            get { return flagZeroedin; }
            set { flagZeroedin = value; }
        }
        public bool AllowPriceChangesSelling
        {
            get { return flagAllowPriceChangesforSelling; }
            set { flagAllowPriceChangesforSelling = value; }
        }
        public int CreditTenderTypeID
        {
            get { return intCreditTenderTypeID; }
            set { intCreditTenderTypeID = value; }
        }
        public string CreditTenderType
        {
            get { return strCreditTenderType; }
            set { strCreditTenderType = value; }
        }

        public int GlobalVoucherItemID
        {
            get { return intGlobalVoucherItemID; }
            set { intGlobalVoucherItemID = value; }
        }
        public string GlobalVoucherItem
        {
            get { return strGlobalVoucherItem; }
            set { strGlobalVoucherItem = value; }
        }

        public bool IncludeTaxForGV
        {
            get { return flagIncludeTaxForGV; }
            set { flagIncludeTaxForGV = value; }
        }
        public bool BuyingPriceAsSuggestedCP
        {
            get { return flagBuyingPrice; }
            set { flagBuyingPrice = value; }
        }

        public int CreditReasonCodeID
        {
            get { return intCreditReasonCodeID; }
            set { intCreditReasonCodeID = value; }
        }

        public string CreditReasonCode
        {
            get { return strCreditReasonCode; }
            set { strCreditReasonCode = value; }
        }
        public string DefaultResalePrice
        {
            get { return strDefaultResalePrice; }
            set { strDefaultResalePrice = value; }
        }
        public string DefaultLabelFormat
        {
            get { return strDefaultLabelFormat; }
            set { strDefaultLabelFormat = value; }
        }


        #region NonNullable

        /// <summary>
        /// Converts the argument with Convert.ToString and tries to parse it as a double using
        /// NumberStyles.Any and the invariant culture. A null argument becomes an empty string and
        /// gives false. " 1,234.50 " gives true because surrounding spaces, thousands separators
        /// and a decimal point are allowed, while "12abc" gives false. The parsed value itself is
        /// discarded.
        /// </summary>
        public bool IsNumeric(object Expression)
        {
            double retNum;

            return Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
        }
        #region ***CreditOptions***

       
        private bool flagTaxonReturn = false;
        private bool flagTaxonSell = false;
        public bool TaxonReturn
        {
            get{ return flagTaxonReturn;}
            set{ flagTaxonReturn = value;}
        }

        public bool TaxonSell
        {
            get{ return flagTaxonSell;}
            set{ flagTaxonSell = value;}
        }


#endregion


     
        /// <summary>
        /// Loaded from the PromptForRet element of the Options node.
        /// </summary>
        private bool flagPrompt = false;
        public bool Prompt
        {
            get{ return flagPrompt;}
            set{ flagPrompt = value;}
        }
        #endregion

      

		/// <summary>
		/// Token string for GetNewMask(int, int, string, string), read from the Mask element; it is
		/// separate from the five order masks used for document numbers.
		/// </summary>
		private string strMask;
		public string Mask
		{
			get{ return strMask;}
			set{ strMask= value;}
		}

		/// <summary>
		/// Default 0, which is enPrintOption.DonotPrint; LoadConfigurationOptionsBB overwrites it
		/// from the Printoption element.
		/// </summary>
		private int intPrintOption = 0;
		public int PrintOption
		{
			get{ return intPrintOption;}
			set{ intPrintOption = value;}
		}

		/// <summary>
		/// Placed between expanded tokens, and also stripped out of the mask text before
		/// tokenising, so any character it shares with token letters would be removed from the
		/// tokens too.
		/// </summary>
		private string strMaskSeparator;
		public string MaskSeparator
		{
			get{ return strMaskSeparator;}
			set{ strMaskSeparator = value;}
		}

		private string strConstant1;
		public string Constant1
		{
			get{ return strConstant1;}
			set{ strConstant1 = value;}
		}

		private string strConstant2;
		public string Constant2
		{
			get{ return strConstant2;}
			set{ strConstant2 = value;}
		}

		private string strConstant3;
		public string Constant3
		{
			get{ return strConstant3;}
			set{ strConstant3 = value;}
		}

        /// <summary>
        /// Serialized rounding settings, handed to roundPriceRounding.Load when loaded and written
        /// unchanged by SaveFBRoundingConfig.
        /// </summary>
        private string strRoundingData;
				
        
        public string RoundingData
        {
            get { return strRoundingData; }
            set { strRoundingData = value; }
        }

        /// <summary>
        /// Created once in the constructor and refilled in place by LoadRoundingOptions and
        /// LoadConfigurationOptionsBB. The property exposes this same object and has no setter.
        /// </summary>
        private RRound roundPriceRounding;
        public RRound PriceRounding
        {
            get { return roundPriceRounding; }
        }

      
        #region  Flags
        
        private bool flagEnableAutoGenSN;
		public bool EnableAutoGenSN
		{
			get{ return flagEnableAutoGenSN;}
			set{ flagEnableAutoGenSN=value;}
		}

		public string AutoGenMask
		{
			get{ return strAutoGenMask;}
			set{ strAutoGenMask=value;}
		}

		public string AutoGenMaskSeparator
		{
			get{ return strAutoGenMaskSeparator;}
			set{ strAutoGenMaskSeparator=value;}
		}
		public string AutoGenConstant1
		{
			get{ return strAutoGenConstant1;}
			set{ strAutoGenConstant1=value;}
		}
		public string AutoGenConstant2
		{
			get{ return strAutoGenConstant2;}
			set{ strAutoGenConstant2=value;}
		}
		#endregion
		#endregion
		#region Constructor

		/// <summary>
		/// Keeps the BusinessRule for later database access and creates an empty RRound, so
		/// PriceRounding is not null even before any Load method runs.
		/// </summary>
		internal Configuration(BusinessRule br)
		{
			b_r = br;
			roundPriceRounding = new RRound();
		}
		#endregion
        #region  Serial Number

        private bool flagEnableSerialNumber;
        public bool EnableSerialNumber
        {
            get { return flagEnableSerialNumber; }
            set { flagEnableSerialNumber = value; }
        }

        private bool flagEnableUnidose;
        public bool IsEnableUnidose
        {
            get { return flagEnableUnidose; }
            set { flagEnableUnidose = value; }
        }

        /// <summary>
        /// Exposes m_intBreakAwayItemsReason. SaveUnidoseConfigurationOptions reads it and
        /// LoadUnidoseConfigurationOptions sets it.
        /// </summary>
        public int intBreakAwayItemsReason
        {
            get { return m_intBreakAwayItemsReason; }
            set { m_intBreakAwayItemsReason = value; }
        }


        private bool flagIncreaseUnidoseQtyOnPOReceive;
        public bool IncreaseUnidoseOnPOReceive
        {
            get { return flagIncreaseUnidoseQtyOnPOReceive; }
            set { flagIncreaseUnidoseQtyOnPOReceive = value; }
        }
        #endregion

        #region Configuraton Options Load and Save...

        #region Methods..

        /// <summary>
        /// Performs no checks and returns true whatever the state of the object.
        /// </summary>
        public bool Validate()
		{

			return true;
		}
		#region  Masking

        /// <summary>
        /// This parameterless overload returns an empty string and touches neither the
        /// configuration nor the database.
        /// </summary>
        public String GetNewMask()
        {

            return ("");

        }

        /// <summary>
        /// Expands the Mask, MaskSeparator and Constant1 to Constant3 options loaded by
        /// LoadConfigurationOptionsBB. Before that load those string fields are null, and the
        /// separator's Trim call in the overload below would throw.
        /// </summary>
        public string GetNewMask(int SeqNumber, int ItemID, string CustAccNo, string Price)
        {
            return (GetNewMask(Mask, MaskSeparator, Constant1, Constant2, Constant3, SeqNumber, ItemID, CustAccNo, Price));
        }
        
		/// <summary>
		/// Builds a code by reading the mask two characters at a time and appending each token's
		/// value; unknown tokens add no text. Item attributes come from the first row GetItemInfo
		/// returns for ItemID and stay empty when there is no row. Example: mask C1-SN-PR with
		/// separator -, Constant1 AB, SeqNumber 42 and Price 9.99 becomes C1SNPR after stripping,
		/// then expands to AB-42-9.99.
		/// </summary>
		public string GetNewMask(string strMaskP, string strMaskSepP, string strc1, string strc2, string strc3, int SeqNumber, int ItemID, string CustAccNo,string Price)
        {

            string BarcodeSize = "";
            string SetColor = "";
            string Size = "";
            
            string token = "";


            System.Text.StringBuilder strMask = new System.Text.StringBuilder();
            // Opened here and closed only after the loop, because an SN token with SeqNumber 0
            // needs this connection for GetUniqueNumberSimple.
            SqlConnection conn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString);
            conn.Open();

            // Removing separator characters leaves a plain run of two-character tokens.
            if (strMaskSepP.Trim().Length > 0)
                strMaskP = strMaskP.Replace(strMaskSepP, "");



            SqlDataReader rd = b_r.DbApp.DO.CommandBBConfig.GetItemInfo(conn, ItemID);
            if (rd.HasRows)
            {
                rd.Read();

                // Ordinals 0, 1 and 2 become BarcodeSize, SetColor and Size, which the switch
                // below emits for the CC, DC and IC tokens respectively.
                BarcodeSize = Convert.ToString(rd.GetString(0));
                SetColor = Convert.ToString(rd.GetString(1));
                Size = Convert.ToString(rd.GetString(2));
            }

            rd.Close();

            if (strMaskSepP.Trim().Length > 0)
                strMaskP = strMaskP.Replace(strMaskSepP, "");


            //Create Mask Number
            while (strMaskP.Length > 0)
            {
                // A separator goes before every token except the first, and only when the
                // separator is not blank. It is added even when the previous token produced no
                // text.
                if (strMaskSepP.Trim().Length > 0 && strMask.Length > 0)
                {

                    strMask.Append(strMaskSepP);
                }

                // Substring(0, 2) throws when a single character is left, so the mask must have an
                // even length after stripping.
                token = strMaskP.Substring(0, 2);

                switch (token)
                {

                    case "C1":		//Constant1
                        strMask.Append(strc1);
                        break;
                    case "C2":		//Constant2
                        strMask.Append(strc2);
                        break;
                    case "C3":		//Constant3
                        strMask.Append(strc3);
                        break;
                    case "SN":      //SeqNumber
                        
                        // A zero SeqNumber means no number was supplied, so a fresh one is taken
                        // from GetUniqueNumberSimple on the open connection. Any other value is
                        // written as is, without padding.
                        if (SeqNumber == 0)
                        {
                            strMask.Append(b_r.DbApp.DO.CommandBBConfig.GetUniqueNumberSimple(conn));
                        }
                        else strMask.Append(SeqNumber.ToString());
                        break;
                    case "CC"		//Category Code
                        :
                        strMask.Append(BarcodeSize);
                        break;
                    case "CA"		//Customer Account Number
                        :
                        strMask.Append(CustAccNo);
                        break;
                    case "DA"		//Date
                        :
                        strMask.Append(DateTime.Now.ToString("ddMMyy"));
                        break;
                    case "DC"		//Department Code
                        :
                        strMask.Append(SetColor);
                        break;
                    case "IC"		//Item Code
                        :
                        strMask.Append(Size);
                        break;
                    case "PR"		//Item Price
                        :
                        strMask.Append(Price);
                        break;
                    case "TI"		//Time
                        :
                        strMask.Append(DateTime.Now.ToString("HHmmss"));
                        break;

                }

                // Drops the token just handled; the loop ends once the mask text is used up.
                strMaskP = strMaskP.Remove(0, 2);

            }
            conn.Close();

            return (strMask.ToString());

        }

		/// <summary>
		/// Returns the next unused document number for objType. It finds the highest existing
		/// number of that DocType that matches the mask's LIKE pattern, cuts the sequence part out,
		/// adds one, then formats candidates with GetNewMaskOrder until one is absent from the
		/// table. Queries run on trans when it is given, else on conn, else on a new connection
		/// from the session. PreLength, SuffLength and SQLFormat must already be set by
		/// SetMaskLength.
		/// </summary>
		public string GetNewOrderNumber( MaskOrderType objType, SqlConnection conn, SqlTransaction trans, bool BlnInv )
		{
			const string strSelectOderNo = "SELECT Max(Number) FROM POD_Order WHERE [DocType]=@DocType AND Number LIKE @Format";

			string strNumber = "";

			long NumberPart = 0;

			string strSelectFunction;
  
			if( BlnInv )
			{
				// Only the table name changes; the DocType and LIKE filters stay the same.
				strSelectFunction = strSelectOderNo.Replace( "POD_Order", "POD_Invoice" );
			}
			else
			{
				strSelectFunction = strSelectOderNo;
			}


			// Stays a fresh Mask when objType matches none of the five cases.
			Mask objMask = new Mask();

			switch( objType ) 
			{
				case MaskOrderType.TransferIn :
					objMask = objMaskTransferIn;
					break;
				case MaskOrderType.TransferOut :
					objMask = objMaskTransferOut;
					break;
				case MaskOrderType.Invoice :
					objMask = objMaskInvoice;
					break;
				case MaskOrderType.CreditInvoice :
					objMask = objMaskCredit;
					break;
				case MaskOrderType.PurchaseOrder :
					objMask = objMaskPurchase;
					break;
			}

			// A bare % would match every number of the type, so it is swapped for the eight-digit
			// sequence pattern.
			if( objMask.SQLFormat == "%" )
				objMask.SQLFormat = strEightSNMask;
			String strSQLLikeParam = objMask.SQLFormat;
			// Wrapping the pattern in % lets it match with any text before or after it, so PO
			// followed by digit classes becomes %PO...%.
			if( !strSQLLikeParam.StartsWith( "%" ) )
				strSQLLikeParam = "%" + strSQLLikeParam ;

			if( !strSQLLikeParam.EndsWith( "%" ) )
				strSQLLikeParam += "%" ;

			if( trans != null )
			{
				 // An empty or DBNull scalar converts to an empty string, which the test below
				 // treats as no previous number.
				 strNumber = Convert.ToString( MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar( trans, CommandType.Text, strSelectFunction,new SqlParameter("@DocType",Convert.ToInt16(objType)),new SqlParameter("@Format",strSQLLikeParam)) );
			}
			else if( conn != null )
			{
				 strNumber = Convert.ToString( MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar( conn, CommandType.Text, strSelectFunction,new SqlParameter("@DocType",Convert.ToInt16(objType)),new SqlParameter("@Format",strSQLLikeParam)) );
			}
			else
			{
				strNumber = Convert.ToString(MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar(((SessionRMS)b_r.Session).ConnectionString, CommandType.Text, strSelectFunction, new SqlParameter("@DocType", Convert.ToInt16(objType)), new SqlParameter("@Format", strSQLLikeParam))); 
			}

			
			// Example with mask C1SISN, Constant1 PO, no separator and store 7: PreLength is 5 and
			// SuffLength is 0, so PO00700000041 loses PO007, parses as 41 and becomes 42, unless
			// StartNo is higher, in which case StartNo is used. Any separator characters left
			// after trimming are removed before parsing.
			if( strNumber.Trim().Length > 0 )
			{
				strNumber = strNumber.Remove( strNumber.Length- objMask.SuffLength,objMask.SuffLength);
				strNumber = strNumber.Remove( 0, objMask.PreLength);
				if(objMask.Seperator !="")
					strNumber = strNumber.Replace(objMask.Seperator,"");

				// A failed parse leaves NumberPart at 0, so the result becomes 1, or StartNo if
				// that is higher.
				Int64.TryParse( strNumber ,out NumberPart);
				NumberPart++;
				if( NumberPart < objMask.StartNo )
					NumberPart = objMask.StartNo;
			}
			else
			{
				// With no earlier number the sequence starts at StartNo, or at 1 when StartNo is
				// 0.
				NumberPart = objMask.StartNo;
                if (NumberPart == 0)
                {
                    NumberPart++;
                }
			}

			//Loop to get the Unique no;
			bool isUnique = false;
			// Uniqueness is checked on Number alone across the whole table, without the DocType
			// filter used for the maximum.
			string strSelectCount = string.Format("SELECT Count([ID]) FROM {0} WHERE [NUMBER]=@Number", BlnInv ? "POD_Invoice" : "POD_Order");
			string newNumber = string.Empty;

			// Each pass formats NumberPart, counts rows holding that exact number and then
			// increments, so when the loop ends NumberPart is one past the number returned.
			while( !isUnique ) 
			{
				//Mask
				
				newNumber = GetNewMaskOrder( objMask.MaskS, objMask.Seperator,objMask.Constant1,objMask.Constant2,objMask.Constant3, NumberPart);
				
				if( trans != null )
				{
					isUnique = Convert.ToInt32( MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar( trans, CommandType.Text, strSelectCount,new SqlParameter("@Number",newNumber) ) )==0;
				}
				else if( conn != null )
				{
					isUnique = Convert.ToInt32( MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar( conn, CommandType.Text, strSelectCount,new SqlParameter("@Number",newNumber) ) )==0;
				}
				else
				{
					isUnique = Convert.ToInt32(MELDADEX.RMSPOP.DB.SqlHelper.ExecuteScalar(((SessionRMS)b_r.Session).ConnectionString, CommandType.Text, strSelectCount, new SqlParameter("@Number", newNumber))) == 0;
				}

				NumberPart++;
			}

			// Records that next value in objMask.StartNo.
			objMask.StartNo = NumberPart;
	
			return newNumber;
		}

		/// <summary>
		/// Order-number counterpart of GetNewMask, with the same two-character tokenising and
		/// separator rules. SN is zero-padded to at least eight digits and SI writes the session
		/// store's ID padded to at least three; there are no item, customer or price tokens.
		/// Example: mask C1SISN, Constant1 TO, store 12 and SeqNumber 42 give TO01200000042.
		/// </summary>
		public string GetNewMaskOrder(string strMaskP, string strMaskSepP, string strc1, string strc2, string strc3, long SeqNumber)
		{

			System.Text.StringBuilder strMask = new System.Text.StringBuilder();

			if( strMaskSepP.Trim().Length > 0 )
				strMaskP = strMaskP.Replace(strMaskSepP,"");

			//Create Mask Number
			while( strMaskP.Length > 0 )
			{
				if( strMask.Length>0 && strMaskSepP.Trim().Length > 0)
				{
					strMask.Append( strMaskSepP );
				}

				string token = strMaskP.Substring(0,2);

				switch ( token )
				{

					case "C1":		//Constant1
						strMask.Append(strc1);
						break;
					case "C2":		//Constant2
						strMask.Append(strc2);
						break;
					case "C3":		//Constant3
						strMask.Append(strc3);
						break;
					case "SN":  //SeqNumber
						// A string of eight zeros is used as a custom format, so 42 becomes
						// 00000042 and a nine-digit value keeps all nine digits.
						strMask.Append(SeqNumber.ToString(new String( Convert.ToChar("0"),8)) );
						break;
					case "SI":  //Store ID
                        // Needs a session with a Store; an ID of 7 is written as 007.
                        strMask.Append(((SessionRMS)b_r.Session).Store.ID.ToString(new String(Convert.ToChar("0"), 3)));
						break;
					case "DA"		//Date
						:
						strMask.Append( DateTime.Now.ToString("ddMMyy") );
						break;
					case "TI"		//Tine
						:
						strMask.Append( DateTime.Now.ToString("HHmmss") );
						break;

				}

				strMaskP = strMaskP.Remove(0,2);
			}

			return strMask.ToString();

		}

		/// <summary>
		/// Delegates to GetUniqueNumberWithTr on the caller's connection; this method neither opens
		/// nor closes it.
		/// </summary>
		public int GetNewSequenceNumber( SqlConnection cn)
		{
			return b_r.DbApp.DO.CommandBBConfig.GetUniqueNumberWithTr(cn);

		}

		#endregion

		/// <summary>
		/// Reads the FB config table on its own connection. When the first row's Data column is not
		/// DBNull, it loads that text into the shared RRound. An empty table or a null Data leaves
		/// the rounding as it was, and true is returned whenever no exception escapes.
		/// </summary>
		public bool LoadRoundingOptions()
		{
			// The using block closes the connection even if GetFBConfig or Load throws.
			using (SqlConnection cn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString))
			{
				cn.Open();
				DataTable dtblConfig = b_r.DbApp.DO.CommandBBConfig.GetFBConfig(cn);
				if (dtblConfig.Rows.Count > 0)
				{
					if (dtblConfig.Rows[0]["Data"] != DBNull.Value)
						roundPriceRounding.Load(dtblConfig.Rows[0]["Data"].ToString());
				}
			}
			return true;
		}

        /// <summary>
        /// Reads the first config row, takes its Options column as XML and copies each element of
        /// the root's Options child into the matching field. Returns false when there is no row.
        /// Otherwise it returns true, including when the column is empty or the Options child is
        /// missing, in which case no field changes.
        /// </summary>
        public bool LoadConfigurationOptionsBB()
        {
            // This connection is not in a using block, so it is closed by hand on both the no-row
            // path and the normal path.
            SqlConnection conn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString);
            conn.Open();
            using (SqlDataReader rd = b_r.DbApp.DO.CommandBBConfig.SelectConfig(conn))
            {
                if (!rd.HasRows)
                {
                    if (rd.IsClosed == false)
                        rd.Close();
                    conn.Close();
                    return (false);
                }
                rd.Read();
                // The column is looked up by the name Options, the same text as the XML child
                // node.
                string strXMLData = rd.GetString(rd.GetOrdinal(m_Options));
                rd.Close();
                conn.Close();
                if (strXMLData.Length == 0)
                    return (true);

                XML objXmlFun = new XML(strXMLData);

                System.Xml.XmlNode rootNode = objXmlFun.DocumentElement;
                System.Xml.XmlNode optionsNode = rootNode.SelectSingleNode(m_Options);
                if (optionsNode != null)
                {
                    // Sell
                    flagEnableRRBuyBack = objXmlFun.XMLBoolean(optionsNode, m_strEnableRRBuyBack);
                    flagZeroedin = objXmlFun.XMLBoolean(optionsNode, m_strActivateZeroedin);
                    intCreditTenderTypeID = objXmlFun.XMLInt(optionsNode, m_strCreditTenderTypeID);
                    strCreditTenderType = objXmlFun.XMLString(optionsNode, m_strCreditTenderType);
                    intGlobalVoucherItemID = objXmlFun.XMLInt(optionsNode, m_strGlobalVoucherItemID);
                    strGlobalVoucherItem = objXmlFun.XMLString(optionsNode, m_strGlobalVoucherItem);
                    flagIncludeTaxForGV = objXmlFun.XMLBoolean(optionsNode, m_strIncludeTaxForGV);
                    flagBuyingPrice = objXmlFun.XMLBoolean(optionsNode, m_strBuyingPriceAsSuggestedCP);
                    intCreditReasonCodeID = objXmlFun.XMLInt(optionsNode, m_strCreditReasonCodeID);
                    strCreditReasonCode = objXmlFun.XMLString(optionsNode, m_strCreditReasonCode);
                    strDefaultResalePrice = objXmlFun.XMLString(optionsNode, m_strDefaultResalePrice);
                    strDefaultLabelFormat = objXmlFun.XMLString(optionsNode, m_strDefaultLabelFormat);
                    flagAllowPriceChangesforSelling = objXmlFun.XMLBoolean(optionsNode, m_strAllowPriceChangesforSelling);
                    // Credit	
                    flagTaxonReturn = objXmlFun.XMLBoolean(optionsNode, m_strTaxonReturn);
                    flagTaxonSell = objXmlFun.XMLBoolean(optionsNode, m_strTaxonSell);
                    // These credit mask fields are what GetNewMask(int, int, string, string)
                    // expands.
                    strMask = objXmlFun.XMLString(optionsNode, m_strMask);
                    intPrintOption = objXmlFun.XMLInt(optionsNode, m_strPrintoption);
                    strMaskSeparator = objXmlFun.XMLString(optionsNode, m_strMaskSeparator);
                    strConstant1 = objXmlFun.XMLString(optionsNode, m_strConstant1);
                    strConstant2 = objXmlFun.XMLString(optionsNode, m_strConstant2);
                    strConstant3 = objXmlFun.XMLString(optionsNode, m_strConstant3);
                    //Round
                    strRoundingData = objXmlFun.XMLString(optionsNode, m_strRoundingData); ;
                    flagPrompt = objXmlFun.XMLBoolean(optionsNode, m_strPromptForRet);
                    m_ReasonCodeID = objXmlFun.XMLInt(optionsNode, m_strReasonCodeID);
                    strReasonCode = objXmlFun.XMLString(optionsNode, m_strReasonCode);
                    intDiscReasonCodeID = objXmlFun.XMLInt(optionsNode, m_strDiscounReasonCodeID);
                    strDiscReasonCode = objXmlFun.XMLString(optionsNode, m_strDiscountReasonCode);
                    if (strRoundingData.Length > 0)
                        roundPriceRounding.Load(strRoundingData);
                }
                return (true);
            }
        }

		/// <summary>
		/// Fills the five order masks from the POP_Mask table when it exists, taking separator,
		/// Constant2, Constant3 and StartNumber from the first row of each Type 0 to 4. The stored
		/// Mask and Constant1 are replaced in every case: the mask becomes C1SN on an HQ database
		/// and C1SISN otherwise, and Constant1 is a fixed two-letter prefix per type. Without the
		/// table only MaskS and Constant1 are set.
		/// </summary>
		public bool LoadMask()
		{
            // Table presence is checked before any query, so a database without POP_Mask still
            // gets default masks.
            if (MELDADEX.RMSPOP.DB.DataAccess.TableExists(((SessionRMS)b_r.Session).ConnectionString, "POP_Mask") == true)
            {
                string strFilter0 = "";
                string strMask = "";
                string strSep = "";
                string strConst1 = "";
                string strConst2 = "";
                string strConst3 = "";

                long intStartNo = 0;
                DataSet dsMask = new DataSet();
                dsMask = MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset(((SessionRMS)b_r.Session).ConnectionString, CommandType.Text, "SELECT * FROM POP_Mask");
                // Index i drives both the prefix switch, by literal number, and the assignment
                // switch, cast against MaskOrderType, so both must map each number to the same
                // type.
                for (int i = 0; i <= 4; i++)
                {
                    strFilter0 = "Type=" + i.ToString();
                    // DataTable.Select with Type=i returns every row of that type; only the first
                    // is used.
                    DataRow[] dr0 = dsMask.Tables[0].Select(strFilter0);
                    if (dr0.Length > 0)
                    {
                        strMask = dr0[0]["Mask"].ToString();
                        strSep = dr0[0]["Seperator"].ToString();
                        strConst1 = dr0[0]["Constant1"].ToString();
                        strConst2 = dr0[0]["Constant2"].ToString();
                        strConst3 = dr0[0][m_strConstant3].ToString();
                        // A DBNull StartNumber makes Convert.ToInt64 throw.
                        intStartNo = Convert.ToInt64(dr0[0]["StartNumber"]);
                    }
                    else
                    {
                        // A missing row resets the values the switch below does not overwrite, so
                        // nothing carries over from the previous type.
                        strSep = "";
                        strConst2 = "";
                        strConst3 = "";
                        intStartNo = 0;
                    }
                    switch (i)
                    {
                        case 0:		//purchase order
                            // The store-ID token is left out on an HQ database and included
                            // elsewhere, which changes the prefix length SetMaskLength computes.
                            if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.HQ)
                            {
                                strMask = "C1SN";
                            }
                            else
                            {
                                strMask = "C1SISN";
                            }
                            strConst1 = "PO";
                            break;
                        case 1:		//Tranfer In
                            if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.HQ)
                            {
                                strMask = "C1SN";
                            }
                            else
                            {
                                strMask = "C1SISN";
                            }
                            strConst1 = "TI";
                            break;
                        case 2:		//Transfer Out
                            if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.HQ)
                            {
                                strMask = "C1SN";
                            }
                            else
                            {
                                strMask = "C1SISN";
                            }
                            strConst1 = "TO";
                            break;
                        case 3:		//invoice
                            if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.HQ)
                            {
                                strMask = "C1SN";
                            }
                            else
                            {
                                strMask = "C1SISN";
                            }
                            strConst1 = "PI";
                            break;
                        case 4:
                            if (ApplicationSession.Configuration.StoreType == StoreDatabaseType.HQ)
                            {
                                strMask = "C1SN";
                            }
                            else
                            {
                                strMask = "C1SISN";
                            }
                            strConst1 = "CI";
                            break;

                    }

                    switch (i)
                    {

                        case (int)MaskOrderType.PurchaseOrder:		//purchase order
                            objMaskPurchase.MaskS = strMask;
                            objMaskPurchase.Seperator = strSep;
                            objMaskPurchase.StartNo = intStartNo;
                            objMaskPurchase.Constant1 = strConst1;
                            objMaskPurchase.Constant2 = strConst2;
                            objMaskPurchase.Constant3 = strConst3;
                            // Type records i, so SaveMask can update or insert the row for the
                            // same type.
                            objMaskPurchase.Type = i;
                            break;
                        case (int)MaskOrderType.TransferIn:		//Tranfer In
                            objMaskTransferIn.MaskS = strMask;
                            objMaskTransferIn.Seperator = strSep;
                            objMaskTransferIn.StartNo = intStartNo;
                            objMaskTransferIn.Constant1 = strConst1;
                            objMaskTransferIn.Constant2 = strConst2;
                            objMaskTransferIn.Constant3 = strConst3;
                            objMaskTransferIn.Type = i;
                            break;
                        case (int)MaskOrderType.TransferOut:		//Transfer Out
                            objMaskTransferOut.MaskS = strMask;
                            objMaskTransferOut.Seperator = strSep;
                            objMaskTransferOut.StartNo = intStartNo;
                            objMaskTransferOut.Constant1 = strConst1;
                            objMaskTransferOut.Constant2 = strConst2;
                            objMaskTransferOut.Constant3 = strConst3;
                            objMaskTransferOut.Type = i;
                            break;
                        case (int)MaskOrderType.Invoice:		//invoice
                            objMaskInvoice.MaskS = strMask;
                            objMaskInvoice.Seperator = strSep;
                            objMaskInvoice.StartNo = intStartNo;
                            objMaskInvoice.Constant1 = strConst1;
                            objMaskInvoice.Constant2 = strConst2;
                            objMaskInvoice.Constant3 = strConst3;
                            objMaskInvoice.Type = i;
                            break;
                        case (int)MaskOrderType.CreditInvoice:
                            objMaskCredit.MaskS = strMask;
                            objMaskCredit.Seperator = strSep;
                            objMaskCredit.StartNo = intStartNo;
                            objMaskCredit.Constant1 = strConst1;
                            objMaskCredit.Constant2 = strConst2;
                            objMaskCredit.Constant3 = strConst3;
                            objMaskCredit.Type = i;
                            break;

                    }

                }
            }
            else
            {
                // Only MaskS and Constant1 are set here; separator, the other constants and
                // StartNo keep whatever the masks already held.
                objMaskPurchase.MaskS = "C1SN";
                objMaskPurchase.Constant1 = "PO";

                objMaskTransferIn.MaskS = "C1SN";
                objMaskTransferIn.Constant1 = "TI";

                objMaskTransferOut.MaskS = "C1SN";
                objMaskTransferOut.Constant1 = "TO";

                objMaskInvoice.MaskS = "C1SN";
                objMaskInvoice.Constant1 = "PI";

                objMaskCredit.MaskS = "C1SN";
                objMaskCredit.Constant1 = "CI";
            }
            // Derived lengths and patterns depend on the masks set above, so this call must follow
            // any change to them.
            SetMaskLength();

            return (true);

		}

		/// <summary>
		/// Writes all five masks inside the caller's transaction. For each type 0 to 4 it updates
		/// the POP_Mask row with that Type, or inserts one when none exists, saving the values the
		/// mask objects hold at that moment, including StartNo.
		/// </summary>
		public void SaveMask(SqlTransaction tran)
		{
			DataSet dsMask = new DataSet();
			// The existing rows are read once, before any write, and used only to choose between
			// update and insert.
			dsMask =  MELDADEX.RMSPOP.DB.SqlHelper.ExecuteDataset( tran, CommandType.Text, "SELECT * FROM POP_Mask");
			Mask objMask = new Mask();
			string strFilter = "";

			for(int i=0;i<=4;i++)
			{
				strFilter = "Type=" + i.ToString();
				DataRow[] dr0 = dsMask.Tables[0].Select(strFilter);

				switch( i ) 
				{
					case 0:		//purchase order
						objMask = objMaskPurchase;
						break;
					case 1:		//Tranfer In
						objMask = objMaskTransferIn;
						break;
					case 2:		//Transfer Out
						objMask = objMaskTransferOut;
						break;
					case 3:		//invoice
						objMask = objMaskInvoice;
						break;
					case 4:
						objMask = objMaskCredit;
						break;

				}

				if( dr0.Length>0 )
					b_r.DbApp.DO.CommandBBConfig.UpdateMask( tran, objMask.MaskS, objMask.Seperator, objMask.StartNo, objMask.Constant1, objMask.Constant2, objMask.Constant3, objMask.Type);
				else
					b_r.DbApp.DO.CommandBBConfig.InsertMask( tran, objMask.MaskS, objMask.Seperator, objMask.StartNo, objMask.Constant1, objMask.Constant2, objMask.Constant3, objMask.Type);
			}
		}

		
		/// <summary>
		/// For each of the five masks, strips the separator and sets PreLength to the text length
		/// before SN, SuffLength to the length of what follows it, and SQLFormat to the LIKE
		/// pattern; GetNewOrderNumber uses these to cut the sequence out of an existing number.
		/// Example: mask C1-SN with separator - and Constant1 PO gives PreLength 3 (PO plus one
		/// separator), SuffLength 0 and the pattern PO- followed by eight digit classes.
		/// </summary>
		public void SetMaskLength()
		{
			Mask objMask = new Mask();
			bool blSep = false;
			string strMaskBase="";
       
			for(int i=0;i<=4;i++)
			{
				
				switch( i ) 
				{
					case 0:		//purchase order
						objMask = objMaskPurchase;
						break;
					case 1:		//Tranfer In
						objMask = objMaskTransferIn;
						break;
					case 2:		//Transfer Out
						objMask = objMaskTransferOut;
						break;
					case 3:		//invoice
						objMask = objMaskInvoice;
						break;
					case 4:
						objMask = objMaskCredit;
						break;
				}
          
				blSep = false;
				strMaskBase = objMask.MaskS;
				// A blank separator counts as none, so the lengths and pattern then include no
				// separator characters.
				if( objMask.Seperator.Trim().Length >0)
				{
					strMaskBase = strMaskBase.Replace(objMask.Seperator,"");
					blSep = true;
				}

				objMask.PreLength = FindLength( strMaskBase, blSep,objMask );
				// IndexOf finds the first SN, and the text after it is measured the same way as
				// the prefix.
				objMask.SuffLength = FindLength( strMaskBase.Substring(strMaskBase.IndexOf("SN") +2), blSep,objMask );
				
				objMask.SQLFormat = Getsqlmask(objMask,blSep);


			}
		}

		/// <summary>
		/// Turns the mask into a SQL LIKE pattern. Constants are copied literally, SN becomes eight
		/// digit classes, SI three, DA or TI six, and the separator is put back between tokens.
		/// Example: C1SISN with Constant1 PI gives PI followed by three and then eight [0-9]
		/// classes.
		/// </summary>
		public string Getsqlmask(Mask objMask, bool blnSep)
		{
			string pattern = "";
			bool blSep = blnSep;
			string strMaskP, token;
			strMaskP = objMask.MaskS;

			if(blSep)
				strMaskP = strMaskP.Replace( objMask.Seperator, "" );

			while ( strMaskP.Length > 0 )
			{
				token = strMaskP.Substring( 0, 2 );
				switch (token)
				{
					case "C1":		//Constant1
						pattern += objMask.Constant1;
						break;
					case "C2":		//Constant2
						pattern += objMask.Constant2;
						break;
					case "C3":		//Constant3
						pattern += objMask.Constant3;
						break;
					case "SN":  //SeqNumber
						pattern += strEightSNMask;
						break;
					case "SI":  //Store ID
						pattern += strThreeInvMask;
						break;
					case "DA"		//Date
						:
						pattern += strFourSNMask;
						break;
					case "TI"		//Tine
						:
						pattern += strFourSNMask;
						break;

				}

				strMaskP = strMaskP.Remove(0,2);
				// A separator goes after a token only when more tokens follow, so the pattern
				// never starts or ends with one.
				if( blSep && strMaskP.Length>0)
					pattern += objMask.Seperator;
			}

			return pattern;
		}

		/// <summary>
		/// Counts the characters the expanded mask produces before its first SN token, or over the
		/// whole text when there is none. Constants add their length, SI adds at least three (more
		/// when the store ID has more digits), DA and TI add six each, and each separator adds one
		/// when blnSep is set. Unknown tokens add nothing.
		/// </summary>
		public int FindLength(string strMask,bool blnSep, Mask objMask)
		{
			bool blSep = blnSep;
			string strMaskP, token;
			strMaskP = strMask;
			int intLength=0;

			while ( strMaskP.Length > 0 )
			{
				token = strMaskP.Substring( 0, 2 );

				switch (token)
				{
					case "C1":		//Constant1
						intLength += objMask.Constant1.Length;
						break;
					case "C2":		//Constant2
						intLength += objMask.Constant2.Length;
						break;
					case "C3":		//Constant3
						intLength += objMask.Constant3.Length;
						break;
					case "SN":  //SeqNumber
						// By the time this returns, the separator after the last prefix token has
						// already been counted, so PreLength reaches the first digit of the
						// sequence.
						return intLength;
					case "SI":  //Store ID
                        // Falls back to length 1 when the business rule, session or store is
                        // missing; the next line raises that to 3, the width of the 000 format.
                        int storeIdLength = this.b_r != null && this.b_r.Session != null && ((SessionRMS)this.b_r.Session).Store != null ? ((SessionRMS)this.b_r.Session).Store.ID.ToString().Length : 1;
						intLength += storeIdLength > 3 ? storeIdLength : 3;
						break;
					case "DA"		//Date
						:
						intLength += 6;
						break;
					case "TI"		//Tine
						:
						intLength += 6;
						break;

				}
              
				strMaskP = strMaskP.Remove(0,2);
				// Each token followed by another adds one separator character. Example: C1-SI-SN
				// with Constant1 PO and store 7 gives 2 + 1 + 3 + 1 = 7.
				if( blSep && strMaskP.Length>0)
					intLength ++;

			}

			return intLength;
		}
		#endregion


        #region ***Credit Options***
        /// <summary>
        /// Saves strRoundingData in the caller's transaction by updating the FB config row. When
        /// the update reports zero rows, it inserts a new row, passing 100 along with the data.
        /// Returns true whenever no exception escapes.
        /// </summary>
        public bool SaveFBRoundingConfig(SqlTransaction tran)
        {
            bool rv = false;
            int Res = b_r.DbApp.DO.CommandBBConfig.UpdateCFBConfig(tran, strRoundingData);
            if (Res == 0)
            {
                b_r.DbApp.DO.CommandBBConfig.InsertFBConfig(tran, 100, strRoundingData);
            }
            rv = true;
            return rv;
        }
        #endregion

        // added funciton  to cinfigure Invoice fro PO
        #region ***Invoice from PO Options***
        #region Constants FranInv
        private const string m_strEnableRRFranPOToInvoice="EnableRRFranPOToInvoice";
        #endregion

        #region Flags for POToInvoice
        private bool flagEnableRRFranPOToInvoice;
        public bool EnableRRFranPOToInvoice
        {
            get { return flagEnableRRFranPOToInvoice; }
            set { flagEnableRRFranPOToInvoice = value; }
        }
        #endregion
        #region Save
        /// <summary>
        /// Writes a document with root Configuration, child Options and a single
        /// EnableRRFranPOToInvoice element, then updates the PO-to-invoice config row, inserting
        /// one when the update reports zero rows. Returns true whenever no exception is thrown.
        /// </summary>
        public bool SaveConfigurationFranPOToInvoice()
        {
            bool blnSaveConfigurationFranInv=false;
            string strOptions;
            XML objXml = new XML();
            System.Xml.XmlNode rootNode = objXml.CreateDocumentElement(m_Configuration);
            //Options
            System.Xml.XmlNode optionsNode = objXml.AddChildNode(rootNode, m_Options);
            // Convert.ToString on a bool gives True or False, which XMLBoolean reads back in the
            // matching load method.
            objXml.AddChildNode(optionsNode, objXml.Element(m_strEnableRRFranPOToInvoice, Convert.ToString(flagEnableRRFranPOToInvoice)));
            strOptions = objXml.XMLConfigOptions;
            using (SqlConnection cn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString))
            {
                cn.Open();
                int Res = b_r.DbApp.DO.CommandPOToInvoiceConfig.UpdateConfig(cn, strOptions);
                if (Res == 0)
                {
                    b_r.DbApp.DO.CommandPOToInvoiceConfig.InsertConfig(cn, strOptions);
                }
                cn.Close();
            }
            blnSaveConfigurationFranInv=true;
            return (blnSaveConfigurationFranInv);	
        }
        #endregion

        #region Load
        /// <summary>
        /// Returns false when there is no config row. It returns true when the row exists, even if
        /// its text is empty or lacks the Options child; in those two cases the flag keeps its
        /// current value.
        /// </summary>
        public bool LoadConfigurationOptionsFranPOToInvoice()
        {
            bool rv;
            SqlConnection conn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString);
            conn.Open();
            using (SqlDataReader rd = b_r.DbApp.DO.CommandPOToInvoiceConfig.SelectConfig(conn))
            {
                if (!rd.HasRows)
                {
                    if (rd.IsClosed == false)
                        rd.Close();
                    conn.Close();
                    rv = false;
                }
                else
                {
                    rd.Read();
                    string strXMLData = rd.GetString(rd.GetOrdinal(m_Options));
                    rd.Close();
                    conn.Close();
                    if (strXMLData.Length == 0)
                        rv = true;
                    else
                    {
                        XML objXmlFun = new XML(strXMLData);
                        System.Xml.XmlNode rootNode = objXmlFun.DocumentElement;
                        System.Xml.XmlNode optionsNode = rootNode.SelectSingleNode(m_Options);
                        if (optionsNode != null)
                        {
                            flagEnableRRFranPOToInvoice = objXmlFun.XMLBoolean(optionsNode, m_strEnableRRFranPOToInvoice);
                        }

                        rv = true;
                    }
                }

                // Both branches above normally close the reader already; the IsClosed check keeps
                // this extra Close from running on a closed reader.
                if (!rd.IsClosed)
                {
                    rd.Close();
                }
            }
            return (rv);

        }
        #endregion

        #endregion

        #region ***Unidose Configuration Options***

        /// <summary>
        /// Serializes the three unidose settings under Configuration/GlobalOptions, then updates
        /// the UnidoseConfig row, or inserts one when the update reports zero rows. The booleans
        /// are written as True or False and the break-away reason as its integer text, for example
        /// -1 when it was never loaded.
        /// </summary>
        public bool SaveUnidoseConfigurationOptions()
        {
            bool isSaved = false;
            string strOptions;
            XML objXml = new XML();
            System.Xml.XmlNode rootNode = objXml.CreateDocumentElement(m_Configuration);

            //Options
            System.Xml.XmlNode optionsNode = objXml.AddChildNode(rootNode, m_GlobalOptions);

            objXml.AddChildNode(optionsNode, objXml.Element(m_strEnableUnidose, Convert.ToString(IsEnableUnidose)));
            // Convert.ToString on the int gives plain digits, which the load method reads back
            // with XMLLong.
            objXml.AddChildNode(optionsNode, objXml.Element(m_strBreakAwayItemReason, Convert.ToString(intBreakAwayItemsReason)));
            objXml.AddChildNode(optionsNode, objXml.Element(m_strIncreaseUnidoseQuantityOnPOReceive, Convert.ToString(IncreaseUnidoseOnPOReceive)));

            strOptions = objXml.XMLConfigOptions;

            using (SqlConnection cn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString))
            {
                cn.Open();
                int Res = b_r.DbApp.DO.UnidoseConfig.UpdateConfig(cn, strOptions);
                if (Res == 0)
                {
                    b_r.DbApp.DO.UnidoseConfig.InsertConfig(cn, strOptions);
                }
            }

            isSaved = true;

            return (isSaved);

        }

        /// <summary>
        /// Copies EnableUnidose, BreakAwayItemReason and IncUdOnPOReceive from the GlobalOptions
        /// child of the stored XML. Unlike the other loaders it also returns true when there is no
        /// row, so the result does not separate a missing row from a real load; the settings then
        /// keep their current values, such as -1 for the reason.
        /// </summary>
        public bool LoadUnidoseConfigurationOptions()
        {
            bool Retvalue;

            SqlConnection conn = new SqlConnection(((SessionRMS)b_r.Session).ConnectionString);

            SqlDataReader rd = null;

            // Using blocks dispose both the connection and the reader, even though the normal path
            // also closes them by hand.
            using (conn)
            {
                conn.Open();

                rd = b_r.DbApp.DO.UnidoseConfig.SelectConfig(conn);


                using (rd)
                {

                    if (!rd.HasRows)
                    {
                        if (rd.IsClosed == false)
                            rd.Close();
                        Retvalue = true;
                    }
                    else
                    {
                        rd.Read();
                        string strXMLData = rd.GetString(rd.GetOrdinal(m_Options));
                        rd.Close();

                        conn.Close();

                        if (strXMLData.Length == 0)
                            Retvalue = true;

                        else
                        {
                            XML objXmlFun = new XML(strXMLData);

                            System.Xml.XmlNode rootNode = objXmlFun.DocumentElement;
                            System.Xml.XmlNode optionsNode = rootNode.SelectSingleNode(m_GlobalOptions);

                            if (optionsNode != null)
                            {
                                IsEnableUnidose = objXmlFun.XMLBoolean(optionsNode, m_strEnableUnidose);
                                // XMLLong's result is narrowed with Convert.ToInt32 to fit the int
                                // property.
                                intBreakAwayItemsReason = Convert.ToInt32(objXmlFun.XMLLong(optionsNode, m_strBreakAwayItemReason));
                                IncreaseUnidoseOnPOReceive = objXmlFun.XMLBoolean(optionsNode, m_strIncreaseUnidoseQuantityOnPOReceive);
                            }

                            Retvalue = true;
                        }
                    }
                }
            }

            return (Retvalue);
        }

        #endregion
        #endregion
    }

	
}
