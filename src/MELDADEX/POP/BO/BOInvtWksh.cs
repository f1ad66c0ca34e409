/*
 * Holds an inventory worksheet as an in-memory DataSet with one Item table, whose columns pair
 * each editable item setting with an XNew copy. It also holds a nested item wrapper and a
 * collection that tracks a single current item. Init or CopyFrom binds a batch, and the batch's
 * Task decides which column pairs Modified compares. Item edits go through borInvtItem setters,
 * which check the new base unit, the three purchase-unit slots and their quantities against each
 * other and against the unit list loaded in the constructor. They then keep PurchUOMIDNew in step
 * with the selected slot. The items collection finds rows through the ID primary key built in
 * GetSchema and adds detached rows to the table on Save.
 */
using System;
using System.Data;
using System.Text;


using MELDADEX.POP.DB;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Common;
using MELDADEX.APP.Core.Shared.Contracts;

using MELDADEX.APP.Resources;

namespace MELDADEX.POP.BO
{
  // *************************************************************
  // Inventory Worksheet
  // *************************************************************
  public class boInvtWksh : boBase
  {
    #region private members

    /// <summary>
    /// Unit-of-measure list loaded once at construction; SetPurchUOMID and PurchUOMText look units
    /// up here by ID, so units added later are not seen by this instance.
    /// </summary>
    hoBaseUOM			baseUOM = null;
    doInvtWksh		invtWkshDb = null;
    /// <summary>
    /// Batch whose Task selects which column pairs count as edits; null until Init or CopyFrom, and
    /// reset to null by Clear.
    /// </summary>
    bohInvtBatch	batch = null;
    /// <summary>
    /// Created once in the constructor and kept for the object's life; Clear only drops its current
    /// item, not the collection itself.
    /// </summary>
    bocInvtItems	items = null;

    #endregion

    #region Data Object Frameworks

    /// <summary>
    /// Initializes a new instance of the <see cref="boInvtWksh"/> class.
    /// </summary>
    internal boInvtWksh(BusinessRule br) : base(br)
    {
      // Load runs here so that every item validation and unit-code lookup can rely on the list
      // being filled.
      baseUOM = new hoBaseUOM(br);
      baseUOM.Load();

      items = new bocInvtItems(this);
    }

    internal bohInvtBatch Batch { get { return batch; } }
    public bocInvtItems Items { get { return items; } }
    public hoBaseUOM BaseUOM { get { return baseUOM; } }

    #endregion

    #region Data Access Frameworks

    /// <summary>
    /// Created lazily on first access and then reused for the life of this object.
    /// </summary>
    internal doInvtWksh doInvtWksh
    {
      get
      {
        if (invtWkshDb == null)
          invtWkshDb = new MELDADEX.POP.DB.doInvtWksh();

        return invtWkshDb;
      }
    }

    /// <summary>
    /// Drops the batch and the current item before the base clear, so no wrapper is left pointing
    /// at a row from the previous storage.
    /// </summary>
    public override void Clear()
    {
      batch = null;
      items.ClearCurrent();

      base.Clear();
    }

    public void Init(bohInvtBatch batch)
    {
      // Clear runs first, so the previous batch and current item never carry over into the new
      // batch.
      Clear();
      this.batch = batch;
    }

    internal void CopyFrom(boInvtWksh value)
    {
      Clear();
      batch = value.Batch;
      // Merge brings in the other worksheet's rows, and AcceptChanges then marks them unchanged.
      // Edits are still detected, because Modified compares each value with its New column rather
      // than using the row state.
      this.Storage.Merge(value.Storage);
      this.Storage.AcceptChanges();
    }

    /// <summary>
    ///   Load method for Item from doInvtWks.  ID is the primary key in Items.ID
    /// </summary>
    /// 
    /// <param name="ID">Item ID (ID) to be loaded</param>
    /// <returns>true if load is successful else</returns>
    public bool AddItem(int ID)
    {
      // Loading is delegated to InventoryWorksheetLoader, which receives this worksheet and the
      // item ID and supplies the boolean result.
      return InventoryWorksheetLoader.LoadByID(this, ID);
    }

    //*****************************************************
    // overriding method from boBase
    //*****************************************************
    public override DataSet GetSchema()
    {
      DataSet ret = new DataSet("WorkSheet");

      DataTable dtI = new DataTable("Item");
      DataColumn col = new DataColumn("ID", typeof(Int32), null, MappingType.Element);
      dtI.Columns.Add(col);
      // The third argument makes ID the table's primary key, which bocInvtItems.Load(int) needs
      // for Rows.Find(ID).
      dtI.Constraints.Add(new UniqueConstraint("ItemKey", new DataColumn[] { col }, true));
      col.AllowDBNull = false;
      col.ReadOnly = true;
      col.Unique = true;
      col = new DataColumn("LastUpdated", typeof(DateTime), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("ItemLookupCode", typeof(string), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("ItemType", typeof(short), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("Description", typeof(string), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("DepartmentID", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("DepartmentCode", typeof(string), null, MappingType.Element);
      dtI.Columns.Add(col);
      col = new DataColumn("DepartmentName", typeof(string), null, MappingType.Element);
      dtI.Columns.Add(col);
      col = new DataColumn("CategoryID", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("CategoryCode", typeof(string), null, MappingType.Element);
      dtI.Columns.Add(col);
      col = new DataColumn("CategoryName", typeof(string), null, MappingType.Element);
      dtI.Columns.Add(col);
      col = new DataColumn("BinLocation", typeof(string), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("Cost", typeof(decimal), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("Price", typeof(decimal), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("TaxID", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("ReorderPoint", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("RestockLevel", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("SupplierID", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("DoNotOrder", typeof(bool), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);

      // From here the columns come in original/New pairs. The New defaults (-1 for tax group, 0
      // for units, 0.0 for quantities) are what a fresh row holds until a setter or loader fills
      // it.
      col = new DataColumn("DoNotOrderNew", typeof(bool), null, MappingType.Element);
      col.AllowDBNull = false;
      dtI.Columns.Add(col);
      col = new DataColumn("TaxGroupID", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = -1;
      dtI.Columns.Add(col);
      col = new DataColumn("TaxGroupIDNew", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = -1;
      dtI.Columns.Add(col);
      col = new DataColumn("UnitOfMeasure", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("UnitOfMeasureNew", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchaseUOM", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchaseUOMNew", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      // PurchUOMIDNew has no original partner; it mirrors whichever slot PurchaseUOMNew selects,
      // kept current by SyncPurchUOMIDNew.
      col = new DataColumn("PurchUOMIDNew", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID1", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID1New", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM1", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM1New", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID2", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID2New", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM2", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM2New", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID3", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchUOMID3New", typeof(int), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM3", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      col = new DataColumn("PurchQtyUOM3New", typeof(double), null, MappingType.Element);
      col.AllowDBNull = false;
      col.DefaultValue = 0.0;
      dtI.Columns.Add(col);
      ret.Tables.Add(dtI);
      // Only views made through the DataSet's DefaultViewManager get this sort; the table's own
      // row order is not changed.
      ret.DefaultViewManager.DataViewSettings["Item"].Sort = "ItemLookupCode";

      return ret;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the InventoryWorksheet batch task.
    /// </summary>
    public boInvtWkshTask Task { get { return Batch == null ? default(boInvtWkshTask) : (boInvtWkshTask)Batch.Task; } }

    /// <summary>
    /// Gets the caption.
    /// </summary>
    public string Caption
    {
      get
      {
        // With no batch bound the caption stays an empty string.
        bool applied = Batch != null;
        StringBuilder caption = new StringBuilder();

        if (applied)
          caption.AppendFormat("Task: {0}", OptionText.GetText(BRule.Session.TextApp["BO_INVTWKSH_TASK"], (int)Batch.Task));

        return caption.ToString();
      }
    }

    #endregion

    public string GetTaskName(boInvtWkshTask task)
    {
      return OptionText.GetText(BRule.Session.TextApp["BO_INVTWKSH_TASK"], (int)task);
    }

    #region borInvtItem

    /// <summary>
    /// Inventory worksheet item.
    /// </summary>
    public class borInvtItem : borBase
    {
      #region Private Members

      boInvtWksh owner = null;

      #endregion

      #region Class Object Frameworks

      /// <summary>
      /// Initializes a new instance of the <see cref="borInvtItem" /> class.
      /// </summary>
      /// <param name="dr">The dr.</param>
      /// <param name="bo">The bo.</param>
      internal borInvtItem(DataRow dr, boInvtWksh bo) : base(dr)
      {
        owner = bo;
      }

      /// <summary>
      /// Gets the parent.
      /// </summary>
      /// <value>
      /// The parent.
      /// </value>
      public boInvtWksh BO
      {
        get { return owner; }
      }
      #endregion

      //-------------------------------
      // Public Members
      //-------------------------------
      public int ID { get { return (int)Row["ID"]; } }

      public string ItemLookupCode { get { return (string)Row["ItemLookupCode"]; } }

      public ItemType ItemType { get { return (ItemType)(Int16)Row["ItemType"]; } }
      public string Description { get { return (string)Row["Description"]; } }

      public int DepartmentID { get { return (int)Row["DepartmentID"]; } }
      public string DepartmentCode
      {
        // The code and name columns allow DBNull, so a missing value reads as an empty string
        // instead of throwing a cast error.
        get { return this.Row.IsNull("DepartmentCode") ? string.Empty : (string)Row["DepartmentCode"]; }
      }
      public string DepartmentName
      {
        get { return this.Row.IsNull("DepartmentName") ? string.Empty : (string)Row["DepartmentName"]; }
      }

      public int CategoryID { get { return (int)Row["CategoryID"]; } }

      public string CategoryCode
      {
        get { return this.Row.IsNull("CategoryCode") ? string.Empty : (string)Row["CategoryCode"]; }
      }
      public string CategoryName
      {
        get { return this.Row.IsNull("CategoryName") ? string.Empty : (string)Row["CategoryName"]; }
      }

      public string BinLocation { get { return (string)Row["BinLocation"]; } }

      public decimal Cost { get { return (decimal)Row["Cost"]; } }
      public decimal Price { get { return (decimal)Row["Price"]; } }

      public int TaxID { get { return (int)Row["TaxID"]; } }

      public double ReorderPoint { get { return (double)Row["ReorderPoint"]; } }

      public double RestockLevel { get { return (double)Row["RestockLevel"]; } }

      /// <summary>
      /// Reads the SupplierID column; the leading i is part of the name only.
      /// </summary>
      public int iSupplierID { get { return (int)Row["SupplierID"]; } }
      public bool DoNotOrder { get { return (bool)Row["DoNotOrder"]; } }
      public bool DoNotOrderNew
      {
        get { return (bool)Row["DoNotOrderNew"]; }
        set { Row["DoNotOrderNew"] = value; }
      }

      public int PurchTaxID { get { return (int)Row["TaxGroupID"]; } }
      public int PurchTaxIDNew
      {
        get { return (int)Row["TaxGroupIDNew"]; }
        set { Row["TaxGroupIDNew"] = value; }
      }

      public int UnitOfMeasure { get { return (int)Row["UnitOfMeasure"]; } }
      public int UnitOfMeasureNew { get { return IUnitOfMeasureNew; } }
      internal int IUnitOfMeasureNew
      {
        get { return (int)Row["UnitOfMeasureNew"]; }
        set { Row["UnitOfMeasureNew"] = value; }
      }
      public int PurchaseUOM { get { return (int)Row["PurchaseUOM"]; } }
      public int PurchaseUOMNew { get { return IPurchaseUOMNew; } }
      internal int IPurchaseUOMNew
      {
        get { return (int)Row["PurchaseUOMNew"]; }
        set { Row["PurchaseUOMNew"] = value; }
      }
      /// <summary>
      /// Resolves the selected original purchase slot to a unit ID. For example, PurchaseUOM 2 with
      /// PurchUOMID2 of 9 gives 9, and PurchaseUOM 0 or any value outside 1 to 3 falls back to
      /// UnitOfMeasure.
      /// </summary>
      public int PurchUOMID
      {
        get
        {
          int uomid = 0;
          switch (this.PurchaseUOM)
          {
            case 1: uomid = PurchUOMID1; break;
            case 2: uomid = PurchUOMID2; break;
            case 3: uomid = PurchUOMID3; break;
            default: uomid = this.UnitOfMeasure; break;
          }
          return uomid;
        }
      }

      public int PurchUOMIDNew { get { return IPurchUOMIDNew; } }
      internal int IPurchUOMIDNew
      {
        get { return (int)Row["PurchUOMIDNew"]; }
        set { Row["PurchUOMIDNew"] = value; }
      }
      public int PurchUOMID1 { get { return (int)Row["PurchUOMID1"]; } }
      public int PurchUOMID1New { get { return PurchUOMID1NewStored; } }
      internal int PurchUOMID1NewStored
      {
        get { return (int)Row["PurchUOMID1New"]; }
        set { Row["PurchUOMID1New"] = value; }
      }
      public int PurchUOMID2 { get { return (int)Row["PurchUOMID2"]; } }
      public int PurchUOMID2New { get { return PurchUOMID2NewStored; } }
      internal int PurchUOMID2NewStored
      {
        get { return (int)Row["PurchUOMID2New"]; }
        set { Row["PurchUOMID2New"] = value; }
      }
      public int PurchUOMID3 { get { return (int)Row["PurchUOMID3"]; } }
      public int PurchUOMID3New { get { return PurchUOMID3NewStored; } }
      internal int PurchUOMID3NewStored
      {
        get { return (int)Row["PurchUOMID3New"]; }
        set { Row["PurchUOMID3New"] = value; }
      }

      public double PurchQtyUOM1 { get { return (double)Row["PurchQtyUOM1"]; } }
      public double PurchQtyUOM1New { get { return PurchQtyUOM1NewStored; } }
      internal double PurchQtyUOM1NewStored
      {
        get { return (double)Row["PurchQtyUOM1New"]; }
        set { Row["PurchQtyUOM1New"] = value; }
      }
      public double PurchQtyUOM2 { get { return (double)Row["PurchQtyUOM2"]; } }
      public double PurchQtyUOM2New { get { return PurchQtyUOM2NewStored; } }
      internal double PurchQtyUOM2NewStored
      {
        get { return (double)Row["PurchQtyUOM2New"]; }
        set { Row["PurchQtyUOM2New"] = value; }
      }
      public double PurchQtyUOM3 { get { return (double)Row["PurchQtyUOM3"]; } }
      public double PurchQtyUOM3New { get { return PurchQtyUOM3NewStored; } }
      internal double PurchQtyUOM3NewStored
      {
        get { return (double)Row["PurchQtyUOM3New"]; }
        set { Row["PurchQtyUOM3New"] = value; }
      }

      /// <summary>
      /// Zeroes every New purchasing column, including the selection, leaving the item with no base
      /// unit and no purchase units on the New side.
      /// </summary>
      internal void ResetPurchasing()
      {
        this.IUnitOfMeasureNew = 0;

        this.PurchUOMID1NewStored = 0;
        this.PurchQtyUOM1NewStored = 0.0;

        this.PurchUOMID2NewStored = 0;
        this.PurchQtyUOM2NewStored = 0.0;

        this.PurchUOMID3NewStored = 0;
        this.PurchQtyUOM3NewStored = 0.0;

        this.IPurchUOMIDNew = 0;
        this.IPurchaseUOMNew = 0;
      }

      /// <summary>
      /// Applies the PurchUOMID rule to the New columns. It must run after any change to the
      /// selection or to a slot, or PurchUOMIDNew would keep naming a unit that is no longer
      /// selected.
      /// </summary>
      internal void SyncPurchUOMIDNew()
      {
        switch (this.IPurchaseUOMNew)
        {
          case 1: this.IPurchUOMIDNew = this.PurchUOMID1NewStored; break;
          case 2: this.IPurchUOMIDNew = this.PurchUOMID2NewStored; break;
          case 3: this.IPurchUOMIDNew = this.PurchUOMID3NewStored; break;
          default: this.IPurchUOMIDNew = this.IUnitOfMeasureNew; break;
        }
      }

      /// <summary>
      /// Accepts 0 at any time and 1 to 3 only when that slot holds a unit. Any other value leaves
      /// invalid true and throws, so the selection can never point at an empty or unknown slot.
      /// </summary>
      internal void SetPurchaseUOM(int val)
      {
        bool invalid = true;
        switch (val)
        {
          case 0: invalid = false; break;
          case 1: invalid = this.PurchUOMID1NewStored == 0; break;
          case 2: invalid = this.PurchUOMID2NewStored == 0; break;
          case 3: invalid = this.PurchUOMID3NewStored == 0; break;
        }
        if (invalid) throw new ValidationException(AppResource.MSG_VAL_INVALID, AppResource.INVTW_PURCH_UOMNEW);
        this.IPurchaseUOMNew = val;
        SyncPurchUOMIDNew();
      }

      /// <summary>
      /// Picks the slot that already holds val and selects it. The checks run from slot 3 down to
      /// the base unit, so the lowest matching index wins. Example: base 4 and slot 2 holding 7
      /// with val 7 gives index 2, while a val held by no slot throws.
      /// </summary>
      public void SetPurchUOMID(int val)
      {
        int idx = -1;
        if (this.PurchUOMID3NewStored == val) idx = 3;
        if (this.PurchUOMID2NewStored == val) idx = 2;
        if (this.PurchUOMID1NewStored == val) idx = 1;
        if (this.IUnitOfMeasureNew == val) idx = 0;
        if (idx == -1)
          throw new ValidationException(AppResource.MSG_VAL_INVALID, AppResource.INVTW_PURCH_UOMNEW);
        this.IPurchaseUOMNew = idx;
        this.IPurchUOMIDNew = val;
      }

      /// <summary>
      /// Puts val into slot index; 0 is the base unit and 0 as a value clears the slot. Any nonzero
      /// unit must exist in BaseUOM and be active, and it must not already sit in another slot or
      /// in the base unit. The method ends with a sync so PurchUOMIDNew follows the change.
      /// </summary>
      public void SetPurchUOMID(int index, int val)
      {
        if (val != 0)
        {
          horBaseUOM uom = this.BO.BaseUOM[val];
          if (uom == null || uom.Inactive)
            throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], null);
        }

        switch (index)
        {
          case 0:
            if (val != 0 &&
               (val == this.PurchUOMID1NewStored ||
                val == this.PurchUOMID2NewStored ||
                val == this.PurchUOMID3NewStored))
              throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.INVTW_PURCH_UOMID), null);
            this.IUnitOfMeasureNew = val;
            break;
          case 1:
            // Clearing a slot also drops the selection back to the base unit when this slot was
            // selected, and zeroes its quantity so the empty-slot rule of SetPurchUOMQty still
            // holds.
            if (val == 0)
            {
              if (this.IPurchaseUOMNew == 1)
                this.IPurchaseUOMNew = 0;
              this.PurchQtyUOM1NewStored = 0.0;
            }
            else
            {
              if (val == this.IUnitOfMeasureNew ||
                  val == this.PurchUOMID2NewStored ||
                  val == this.PurchUOMID3NewStored)
                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.INVTW_PURCH_UOMID1), null);
              // A newly filled slot starts at quantity 1.0 so it meets the above-zero rule;
              // ApplyPurchUom overwrites this with the real multiplier.
              this.PurchQtyUOM1NewStored = 1.0;
            }
            this.PurchUOMID1NewStored = val;
            break;
          case 2:
            if (val == 0)
            {
              if (this.IPurchaseUOMNew == 2)
                this.IPurchaseUOMNew = 0;
              this.PurchQtyUOM2NewStored = 0.0;
            }
            else
            {
              if (val == this.IUnitOfMeasureNew ||
                  val == this.PurchUOMID1NewStored ||
                  val == this.PurchUOMID3NewStored)
                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.INVTW_PURCH_UOMID2), null);
              this.PurchQtyUOM2NewStored = 1.0;
            }
            this.PurchUOMID2NewStored = val;
            break;
          case 3:
            if (val == 0)
            {
              if (this.IPurchaseUOMNew == 3)
                this.IPurchaseUOMNew = 0;
              this.PurchQtyUOM3NewStored = 0.0;
            }
            else
            {
              if (val == this.IUnitOfMeasureNew ||
                  val == this.PurchUOMID1NewStored ||
                  val == this.PurchUOMID2NewStored)
                throw new ValidationException(string.Format(AppResource.UNIQUE_MSG, AppResource.INVTW_PURCH_UOMID3), null);
              this.PurchQtyUOM3NewStored = 1.0;
            }
            this.PurchUOMID3NewStored = val;
            break;
          default: break;
        }

        this.SyncPurchUOMIDNew();
      }

      /// <summary>
      /// Sets a slot's conversion quantity: an empty slot accepts only 0 and a filled slot accepts
      /// only values above 0. Indexes other than 1 to 3 change nothing.
      /// </summary>
      public void SetPurchUOMQty(int index, double val)
      {
        switch (index)
        {
          case 1:
            if (this.PurchUOMID1NewStored == 0)
            {
              if (val != 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM1New");
            }
            else if (val <= 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM1New");
            this.PurchQtyUOM1NewStored = val;
            break;
          case 2:
            if (this.PurchUOMID2NewStored == 0)
            {
              if (val != 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM2New");
            }
            else if (val <= 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM2New");
            this.PurchQtyUOM2NewStored = val;
            break;
          case 3:
            if (this.PurchUOMID3NewStored == 0)
            {
              if (val != 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM3New");
            }
            else if (val <= 0) throw new ValidationException(((SessionRMS)this.BO.BRule.Session).TextRms["MSG_VAL_INVALID"], "PurchQtyUOM3New");
            this.PurchQtyUOM3NewStored = val;
            break;
        }
      }

      /// <summary>
      /// Merges one unit into the New purchasing set. A multiplier above 1 puts it into a purchase
      /// slot with that quantity; otherwise it becomes the base unit. When unique is true, the slot
      /// used is also selected as the purchase unit.
      /// </summary>
      internal void ApplyPurchUom(int unitOfMeasure, double multiplier, bool unique)
      {
        int uomid = -1;

        if (multiplier > 1)
        {
          // A unit that is already the new base unit, or unit 0, is left as it is for multipliers
          // above 1.
          if (unitOfMeasure == 0 || this.IUnitOfMeasureNew == unitOfMeasure) return;

          // The first slot holding the unit is kept and any later duplicates are cleared, so the
          // unit ends up in one slot only.
          if (this.PurchUOMID1NewStored == unitOfMeasure) uomid = 1;
          if (this.PurchUOMID2NewStored == unitOfMeasure)
          {
            if (uomid == -1) uomid = 2;
            else this.SetPurchUOMID(2, 0);
          }
          if (this.PurchUOMID3NewStored == unitOfMeasure)
          {
            if (uomid == -1) uomid = 3;
            else this.SetPurchUOMID(3, 0);
          }
          // When no slot holds the unit, the first empty slot takes it. With all three slots full,
          // uomid stays -1, nothing is assigned and the selection step below is skipped.
          if (uomid == -1)
          {
            if (this.PurchUOMID1NewStored == 0) uomid = 1;
            if (uomid == -1 && this.PurchUOMID2NewStored == 0) uomid = 2;
            if (uomid == -1 && this.PurchUOMID3NewStored == 0) uomid = 3;
            if (uomid > 0) this.SetPurchUOMID(uomid, unitOfMeasure);
          }
          // Example: slot 1 holds 5 and slot 2 is empty; ApplyPurchUom(7, 12, true) puts 7 in slot
          // 2 at quantity 1.0, then sets the quantity to 12 and selects slot 2, so PurchUOMIDNew
          // becomes 7.
          if (uomid > 0) this.SetPurchUOMQty(uomid, multiplier);
        }
        else
        {
          uomid = 0;
          // Any slot holding the unit is cleared first, because setting it as the base unit would
          // otherwise fail the uniqueness check in SetPurchUOMID.
          if (this.PurchUOMID3NewStored == unitOfMeasure) this.SetPurchUOMID(3, 0);
          if (this.PurchUOMID2NewStored == unitOfMeasure) this.SetPurchUOMID(2, 0);
          if (this.PurchUOMID1NewStored == unitOfMeasure) this.SetPurchUOMID(1, 0);
          this.SetPurchUOMID(0, unitOfMeasure);
        }

        if (unique && uomid >= 0)
        {
          this.SetPurchaseUOM(uomid);
        }
      }

      /// <summary>
      /// Removes val from every slot and from the base unit, each through SetPurchUOMID, so
      /// quantities and the selection are reset the same way. A val of 0 is ignored.
      /// </summary>
      internal void ClearPurchUomMatches(int val)
      {
        if (val == 0) return;
        if (this.PurchUOMID3NewStored == val) this.SetPurchUOMID(3, 0);
        if (this.PurchUOMID2NewStored == val) this.SetPurchUOMID(2, 0);
        if (this.PurchUOMID1NewStored == val) this.SetPurchUOMID(1, 0);
        if (this.IUnitOfMeasureNew == val) this.SetPurchUOMID(0, 0);
      }

      /// <summary>
      /// Gives the unit code for an original-side slot: -1 for the selected purchase unit, 0 for
      /// the base unit, 1 to 3 for the slots. An empty slot, an unknown unit or any other index
      /// gives an empty string.
      /// </summary>
      public string PurchUOMText(int index)
      {
        int uomid = 0;
        switch (index)
        {
          case -1: uomid = this.PurchUOMID; break;
          case 0: uomid = this.UnitOfMeasure; break;
          case 1: uomid = this.PurchUOMID1; break;
          case 2: uomid = this.PurchUOMID2; break;
          case 3: uomid = this.PurchUOMID3; break;
        }

        if (uomid != 0)
        {
          horBaseUOM uom = this.BO.BaseUOM[uomid];
          if (uom != null) return uom.Code;
        }

        return string.Empty;
      }

      public string PurchUOMQtyText(int index)
      {
        double qty = 0;
        switch (index)
        {
          case 1: qty = this.PurchQtyUOM1; break;
          case 2: qty = this.PurchQtyUOM2; break;
          case 3: qty = this.PurchQtyUOM3; break;
        }

        // A zero quantity, which is what an empty slot holds, shows as blank; ToString uses the
        // current culture's number format.
        return qty != 0 ? qty.ToString() : string.Empty;
      }

      /// <summary>
      /// Gets a value indicating whether this instance has been modified.
      /// </summary>
      /// <value>
      /// <c>true</c> if modified; otherwise, <c>false</c>.
      /// </value>
      public bool Modified
      {
        get
        {
          bool modified = false;
          // With no batch bound, Task gives the enum default; a task value with no case here
          // leaves modified false.
          boInvtWkshTask task = BO.Task;

          switch (task)
          {
            case boInvtWkshTask.Tax:
              modified = this.PurchTaxID != this.PurchTaxIDNew;
              break;
            case boInvtWkshTask.PurchUOM:
            case boInvtWkshTask.ItemUOM:
              // Both unit tasks compare the whole purchasing set, so changing any slot, quantity,
              // the selection or the base unit marks the item modified.
              modified = this.UnitOfMeasure != this.UnitOfMeasureNew ||
                         this.PurchaseUOM != this.PurchaseUOMNew ||
                         this.PurchUOMID1 != this.PurchUOMID1New ||
                         this.PurchUOMID2 != this.PurchUOMID2New ||
                         this.PurchUOMID3 != this.PurchUOMID3New ||
                         this.PurchQtyUOM1 != this.PurchQtyUOM1New ||
                         this.PurchQtyUOM2 != this.PurchQtyUOM2New ||
                         this.PurchQtyUOM3 != this.PurchQtyUOM3New;
              break;
            case boInvtWkshTask.DoNotOrder:
              modified = this.DoNotOrder != this.DoNotOrderNew;
              break;
          }

          return modified;
        }
      }
    }

    /// <summary>
    /// Collection of inventory worksheet items.
    /// </summary>
    public class bocInvtItems : bocBase
    {
      #region Private Members

      boInvtWksh owner = null;
      borInvtItem current = null;

      #endregion

      #region Collection Object Frameworks

      /// <summary>
      /// Initializes a new instance of the <see cref="bocInvtItems" /> class.
      /// </summary>
      /// <param name="bo">The bo.</param>
      internal bocInvtItems(boInvtWksh bo)
      {
        owner = bo;
      }

      /// <summary>
      /// Gets the storage.
      /// </summary>
      /// <value>
      /// The storage.
      /// </value>
      private DataTable stItems
      {
        get { return owner.Storage.Tables["Item"]; }
      }

      /// <summary>
      /// Gets the rows.
      /// </summary>
      internal override DataRow[] Rows
      {
        // CurrentRows leaves out rows marked deleted by Delete, so enumeration only sees live
        // items.
        get { return stItems.Select("", "", DataViewRowState.CurrentRows); }
      }

      /// <summary>
      /// Instantiates the business object
      /// </summary>
      /// <param name="row"></param>
      /// <returns></returns>
      internal override borBase CreateRecord(DataRow row)
      {
        return new borInvtItem(row, owner);
      }

      /// <summary>
      /// Gets the current borInvtItem instance.
      /// </summary>
      /// <value>
      /// The managed <see cref="borInvtItem"/> object.
      /// </value>
      public borInvtItem Current
      {
        get { return current; }
      }

      #endregion

      /// <summary>
      /// Gets the BO.
      /// </summary>
      /// <returns>Given and generated InvtWksh object for the collection.</returns>
      public boInvtWksh BO { get { return owner; } }

      //******************** PUBLIC MEMBERS ***********************//

      /// <summary>
      /// Cancel the workspace
      /// </summary>
      internal void ClearCurrent()
      {
        current = null;
      }

      /// <summary>
      /// Builds a detached row holding the schema defaults and makes it current; the row joins the
      /// table only when Save is called.
      /// </summary>
      internal bool AddNew()
      {
        current = new borInvtItem(this.stItems.NewRow(), owner);

        return (current != null);
      }

      //******************** INTERNAL MEMBERS *********************//
      /// <summary>
      /// Saves this instance.
      /// </summary>
      /// <returns>true if the save is successful otherwise false</returns>
      internal bool Save()
      {
        bool valid;

        // An already attached row counts as saved without any action, because its edits were
        // written straight into the table.
        if (current == null)
          valid = false;
        else if (current.Row.RowState != DataRowState.Detached)
        {
          valid = true;
        }
        else
        {
          // CheckModify runs before the Add, so if it throws, the detached row is not added.
          current.CheckModify();
          this.stItems.Rows.Add(current.Row);
          valid = true;
        }
        return valid;
      }



      //******** CRUD Methods *******//
      /// <summary>
      /// Load method for Item.  ID is the primary key in Item.
      /// </summary>
      /// 
      /// <param name="ID">Item ID (ID) to be loaded</param>
      /// <returns>true if load is successful else</returns>
      public bool Load(int ID)
      {
        // Returns early when the requested item is already current, skipping the primary-key
        // lookup.
        if (current != null && current.ID == ID)
        {
          return true;
        }

        // Find depends on the primary key defined in GetSchema; an ID with no row returns false
        // and leaves current unchanged.
        DataRow row = stItems.Rows.Find(ID);
        if (row == null)
          return false;

        if (current == null)
          current = new borInvtItem(row, owner);
        else
          current.ReplaceRow(row);

        return current != null;
      }

      /// <summary>
      /// Load method for Item from DataRow.
      /// </summary>
      /// 
      /// <param name="dr">Item Data Row to Load</param>
      /// <returns>true if load is successful else</returns>
      public bool Load(DataRow dr)
      {
        if (dr == null)
          return false;

        // Rows are matched by ID rather than by reference, so a different row object with the same
        // ID is treated as already loaded and the wrapper keeps its old row.
        if (current != null && current.ID == (int)dr["ID"])
          return true;

        if (current == null)
          current = new borInvtItem(dr, owner);
        else
          current.ReplaceRow(dr);

        return current != null;
      }

      /// <summary>
      /// Load method for Item from DataRowView.
      /// </summary>
      /// 
      /// <param name="drv">Item Data Row View to Load</param>
      /// <returns>true if load is successful else</returns>
      public bool Load(DataRowView drv)
      {
        return drv == null ? false : this.Load(drv.Row);
      }

      /// <summary>
      /// Deletes this instance.
      /// </summary>
      public bool Delete()
      {
        if (current == null)
          return false;
        else
        {
          // Marks the row deleted (a row added since the last AcceptChanges is removed outright)
          // and clears current, so a later Save returns false until another item is loaded or
          // added.
          current.Row.Delete();
          current = null;
          return true;
        }
      }
    }

    #endregion
  }
}
