/*
 * Tracks per-line sales tax and invoice totals, with one horTaxTotalEntry per sales tax ID (ID 0
 * is the total entry) and one TaxCalcLine per caller line ID. A full recompute resets computed
 * totals, sums every line's base amounts, derives the invoice discount rate from those sums,
 * computes each line's taxes at that rate, then sums the tax. ComputeTaxes reads discountRate, so
 * CalculateDiscount must run between the two line passes. Incremental updates release one line's
 * earlier contributions, recompute only that line and report whether the total amount or total tax
 * changed. One family of methods starts from unit cost, the "Inclusive"/"WithDiscount" family from
 * a separately given unit amount.
 */
using System;
using System.Collections;
using MELDADEX.APP.Core.Shared.Contracts;
using MELDADEX.POP.Common;
using MELDADEX.RMSPOP.Common;
using IEnumerator=System.Collections.IEnumerator;

namespace MELDADEX.POP.BO
{
  public class hoTaxCalculator:hoBase,IEnumerable
  {
    /// <summary>
    /// Keyed by the caller's line ID and holding TaxCalcLine objects, while taxes is keyed by sales
    /// tax ID.
    /// </summary>
    private Hashtable entries;
    private Hashtable taxes;
    /// <summary>
    /// Entry whose ID is 0; it stays null if no sales tax has that ID, and every line uses it as
    /// its slot 0.
    /// </summary>
    private horTaxTotalEntry totalentry;
    private decimal totalTax;
    private decimal totalAmount;
    /// <summary>
    /// The first sum uses qtybase and the second uses quantity, except in Order mode, where both
    /// use qtybase. The discountable pair holds the same sums for discountable lines only.
    /// </summary>
    private decimal lineBaseTotal;
    private decimal lineBaseTotal2;
    private decimal discountableBase;
    private decimal discountableBase2;
    /// <summary>
    /// Fraction taken off unit amounts, from 0 to 1; discountAmount is the amount requested and
    /// appliedDiscount is what is taken off lineBaseTotal2.
    /// </summary>
    private decimal discountRate;
    private decimal discountAmount;
    private decimal appliedDiscount;
    private InvoiceDiscountMode discountMode;
    private double discountValue;
    /// <summary>
    /// Multiplies each tax's fixed per-unit amount and is put back to 1 by ResetTotals.
    /// </summary>
    private double scaleFactor;
    private hoeTaxCalcMode calcMode;
    internal hoTaxCalculator(BusinessRule br)
      : base(br)
    {
      entries = new Hashtable();
      taxes = new Hashtable();

      // Hashtable.Add throws on a duplicate key, so each sales tax ID must be unique.
      foreach (horSalesTax s in br.Shared.ItemTax.SalesTaxes)
      {
        horTaxTotalEntry t1 = new horTaxTotalEntry(s);
        taxes.Add(t1.ID,t1);
        if (t1.ID == 0) totalentry = t1;
      }
    }
    internal horTaxTotalEntry TotalEntry
    {
      get { return totalentry; }
    }

    public decimal TotalAmtTax
    {
      get
      {
        return totalAmount+totalTax;
      }
    }

    public decimal TotalAmount
    {
      get { return totalAmount; }
    }

    public decimal TotalTax
    {
      get { return totalTax; }
    }

    public InvoiceDiscountMode DiscountMode
    {
      get { return discountMode; }
    }

    public Double DiscountValue
    {
      get { return discountValue; }
    }

    public decimal DiscountAmount
    {
      get { return Math.Round(appliedDiscount,CurrencyDecimals.DisplayDigits); }
    }
    public decimal DiscountRate
    {
      get { return discountRate; }
    }
    public double TaxRate
    {
      // Ratio of tax to amount, e.g. tax 7.50 on 50.00 gives 0.15, and 0 when there is no amount.
      get { return totalAmount==0 ? 0.0 : Math.Round(Convert.ToDouble(totalTax/totalAmount),4); }
    }
    public horTaxTotalEntry this[int index]
    {
      // Returns null for an unknown tax ID.
      get { return taxes[index] as horTaxTotalEntry; }
    }

    public horTaxSourceEntryBase GetEntry(int index) { return entries[index] as horTaxSourceEntryBase; }

    internal hoeTaxCalcMode CalcMode
    {
      get { return calcMode; }
      set { calcMode = value; }
    }

    public IEnumerator GetEnumerator() { return taxes.Values.GetEnumerator(); }

    /// <summary>
    /// Holds one line's inputs (inherited fields) and what it last added into each tax entry, so
    /// those amounts can be taken out again exactly.
    /// </summary>
    private class TaxCalcLine:horTaxSourceEntryBase
    {
      private hoTaxCalculator calculator;
      private horItemTax itemTax;
      private LineTaxAmounts[] amounts;
 
      internal TaxCalcLine(hoTaxCalculator owner,int id, int itemTaxId):base(id)
      {
        calculator = owner;
        itemTax = owner.BRule.Shared.ItemTax[itemTaxId];
        // Slot 0 is the total entry, and slots 1 onward follow itemTax.Taxes in order. Each of
        // those tax IDs must be present in the calculator's table.
        amounts = new LineTaxAmounts[itemTax.Taxes.Length+1];
        amounts[0] = new LineTaxAmounts(owner.TotalEntry);
        for (int ii=1;ii<amounts.Length;ii++)
          amounts[ii] = new LineTaxAmounts(owner[itemTax.Taxes[ii-1].ID]);
      }
      public int LineId
      { 
        get { return itemTax.ID; }
      }

      internal void ComputeBaseAmounts()
      {
        // With unitcost 2.50, qtybase 3 and quantity 2, this gives 7.50 and 5.00, or 7.50 twice in
        // Order mode.
        _linebaseamt = Math.Round(unitcost * (decimal)qtybase, CurrencyDecimals.DisplayDigits);
        _linebaseamt2 = calculator.calcMode==hoeTaxCalcMode.Order ? _linebaseamt : Math.Round(unitcost * (decimal)quantity,CurrencyDecimals.DisplayDigits);
        // Feeds the calculator sums that CalculateDiscount reads.
        calculator.AccumulateTotals(inv_disc,_linebaseamt,_linebaseamt2);
      }
      internal void RevertBaseAmounts()
      {
        // Takes out the stored amounts under the current inv_disc flag, so it must run before
        // SetInputs changes them.
        calculator.AccumulateTotals(inv_disc,-_linebaseamt,-_linebaseamt2);
        _linebaseamt = 0;
        _linebaseamt2 = 0;
      }
      internal void ComputeTaxes()
      {
        _quantity = calculator.calcMode==hoeTaxCalcMode.Order ? qtybase : quantity;
        decimal _qty = (decimal)_quantity;
        if (inv_disc)
        {
          // Example: unitcost 10 at discountRate 0.1 gives 9.00 per unit.
          _unitamount = Math.Round(unitcost*(1.0m-calculator.discountRate),CurrencyDecimals.CostDigits);
        }
        else
        {
          _unitamount = unitcost;
        }
        _unitdiscount = unitcost-_unitamount;
        _lineamount = Math.Round(_unitamount*_qty,CurrencyDecimals.DisplayDigits);

        // A zero line amount adds nothing to the tax entries, and keeps no older amounts that a
        // later release would take out of them again.
        if (_lineamount==0) { for (int ii=0; ii<amounts.Length; ii++) amounts[ii] = new LineTaxAmounts(amounts[ii].salesTaxEntry); return; }
        _taxrate = 0;
        decimal total = _unitamount;
        decimal nonitemstax = _unitamount;
        for (int ii=1,istop=amounts.Length; ii<istop; ii++)
        {
          // nonitemstax is left at the unit amount only when the item has no taxes, so slot 0
          // records an untaxed base; with any tax it records 0.
          nonitemstax = 0;
          horSalesTax stax = amounts[ii].salesTaxEntry.SalesTax;
          // Compounding: on a unit amount of 100 with 10% then 5% including previous tax, the
          // second base is 110 and gives 5.50.
          decimal taxbase = stax.IncludePreviousTax ? total : _unitamount;
          // With a minimum of 20, a base of 15 pays nothing, and a base of 50 is taxed on 30 when
          // ApplyOverMinimum is set.
          if (stax.ItemMinimum!=0)
          {
            if (taxbase<stax.ItemMinimum)
              taxbase = 0;
            else if (stax.ApplyOverMinimum)
              taxbase -= stax.ItemMinimum;
          }
          if (stax.ItemMaximum!=0 && taxbase>stax.ItemMaximum) 
            taxbase = stax.ItemMaximum;
          // The fixed part is per unit, scaled by scaleFactor, and is charged only when some base
          // remains.
          decimal taxAmount = taxbase!=0 ? ((taxbase*stax.Rate/100m) + (stax.FixedAmountValue*(decimal)calculator.scaleFactor)) : 0;
          total += taxAmount;

          amounts[ii].lineTax = taxAmount*_qty;
          amounts[ii].lineTaxBase = taxbase*_qty;
          // The undiscounted base and the discount are recorded for discountable lines only;
          // CalculateTotalTax(true) reads them as manualReserve and computedReserve.
          if (inv_disc)
          {
            amounts[ii].lineDiscount = _unitdiscount*_qty;
            amounts[ii].lineBase = unitcost*_qty;
          }
          else
          {
            amounts[ii].lineDiscount = 0;
            amounts[ii].lineBase = 0;
          }
          // The values stay in the slot after being added, so ReleaseTaxAmounts can subtract the
          // same figures later.
          amounts[ii].Add();
        }
        amounts[0].lineTax = 0;
        amounts[0].lineTaxBase = nonitemstax*_qty;
        amounts[0].lineDiscount = 0;
        amounts[0].lineBase = 0;
        amounts[0].Add();
        // Unit amount 100 with total 115.50 gives 0.155.
        if (_unitamount!=0) _taxrate = Math.Round(Convert.ToDouble((total-_unitamount)/_unitamount),4);
      }
      /// <summary>
      /// Subtract zeroes each slot, so a second release takes nothing more out.
      /// </summary>
      internal void ReleaseTaxAmounts() { for (int ii=0,istop=amounts.Length; ii<istop; ii++) amounts[ii].Subtract(); }
      /// <summary>
      /// A becomes qtybase, b quantity, B the unit cost rounded to cost digits, and C the
      /// discountable flag.
      /// </summary>
      internal void SetInputs(double A, double b, decimal B, bool C) { qtybase = A; quantity = b; unitcost = Math.Round(B,CurrencyDecimals.CostDigits); inv_disc = C; }
      internal void SetInputsWithAmount(double A, double b, decimal B, decimal amount, double discRate, bool C)
      {
        qtybase = A;
        quantity = b;
        unitcost = Math.Round(B,CurrencyDecimals.CostDigits);
        inv_disc = C;
        // This amount, not unitcost, is the starting value for the inclusive tax pass.
        _unitamount = Math.Round(amount,CurrencyDecimals.CostDigits);
        _lineDiscRate = discRate;
      }
      internal void ComputeBaseAmountsInclusive()
      {
        // The inclusive base comes from UnitAmount rather than from unitcost.
        decimal amount = UnitAmount;
        _linebaseamt = Math.Round(amount * (decimal)qtybase, CurrencyDecimals.DisplayDigits);
        _linebaseamt2 = calculator.calcMode==hoeTaxCalcMode.Order ? _linebaseamt : Math.Round(amount * (decimal)quantity,CurrencyDecimals.DisplayDigits);
        calculator.AccumulateTotals(inv_disc,_linebaseamt,_linebaseamt2);
      }
      internal void ComputeTaxesInclusive()
      {
        _quantity = calculator.calcMode==hoeTaxCalcMode.Order ? qtybase : quantity;
        decimal _qty = (decimal)_quantity;
        decimal unitamount = 0;
        if (inv_disc)
        {
          // The inclusive path discounts the amount given to SetInputsWithAmount. The unit
          // discount is measured from that amount too.
          unitamount = Math.Round(_unitamount*(1.0m-calculator.discountRate),CurrencyDecimals.CostDigits);
        }
        else
        {
          unitamount = _unitamount;
        }
        // Example: a given amount of 12.00 at rate 0.25 leaves 9.00, so the unit discount is 3.00.
        _unitdiscount = _unitamount-unitamount;
        _lineamount = Math.Round(unitamount*_qty,CurrencyDecimals.DisplayDigits);

        if (_lineamount==0) { for (int ii=0; ii<amounts.Length; ii++) amounts[ii] = new LineTaxAmounts(amounts[ii].salesTaxEntry); return; }
        _taxrate = 0;
        decimal total = unitamount;
        decimal nonitemstax = unitamount;
        for (int ii=1,istop=amounts.Length; ii<istop; ii++)
        {
          nonitemstax = 0;
          horSalesTax stax = amounts[ii].salesTaxEntry.SalesTax;
          decimal taxbase = stax.IncludePreviousTax ? total : unitamount;
          if (stax.ItemMinimum!=0)
          {
            if (taxbase<stax.ItemMinimum)
              taxbase = 0;
            else if (stax.ApplyOverMinimum)
              taxbase -= stax.ItemMinimum;
          }
          if (stax.ItemMaximum!=0 && taxbase>stax.ItemMaximum) 
            taxbase = stax.ItemMaximum;
          decimal taxAmount = taxbase!=0 ? ((taxbase*stax.Rate/100m) + (stax.FixedAmountValue*(decimal)calculator.scaleFactor)) : 0;
          total += taxAmount;

          amounts[ii].lineTax = taxAmount*_qty;
          amounts[ii].lineTaxBase = taxbase*_qty;
          if (inv_disc)
          {
            amounts[ii].lineDiscount = _unitdiscount*_qty;
            // The undiscounted base here is the given amount, not unitcost.
            amounts[ii].lineBase = _unitamount*_qty;
          }
          else
          {
            amounts[ii].lineDiscount = 0;
            amounts[ii].lineBase = 0;
          }
          amounts[ii].Add();
        }
        amounts[0].lineTax = 0;
        amounts[0].lineTaxBase = nonitemstax*_qty;
        amounts[0].lineDiscount = 0;
        amounts[0].lineBase = 0;
        amounts[0].Add();
        if (unitamount!=0) _taxrate = Math.Round(Convert.ToDouble((total-unitamount)/unitamount),4);
      }
      /// <summary>
      /// Because this is a struct held in an array, Add and Subtract called on amounts[ii] change
      /// the array element itself. A copy in a local would keep values that are not zeroed.
      /// </summary>
      private struct LineTaxAmounts
      {
        public readonly horTaxTotalEntry salesTaxEntry;
        public decimal lineTax;
        public decimal lineTaxBase;
        public decimal lineDiscount;
        public decimal lineBase;
        public LineTaxAmounts(horTaxTotalEntry a) { salesTaxEntry = a; lineTax = 0; lineTaxBase = 0; lineDiscount = 0; lineBase = 0; }
        public void Subtract()
        {
          salesTaxEntry.computedAmount -= lineTax;
          salesTaxEntry.computedBaseAmt -= lineTaxBase;
          salesTaxEntry.computedReserve -= lineDiscount;
          salesTaxEntry.manualReserve -= lineBase;
          lineTax = 0; lineTaxBase = 0; lineDiscount = 0; lineBase = 0;
        }
        public void Add()
        {
          salesTaxEntry.computedAmount += lineTax;
          salesTaxEntry.computedBaseAmt += lineTaxBase;
          salesTaxEntry.computedReserve += lineDiscount;
          salesTaxEntry.manualReserve += lineBase;
        }
      }
    }


    /// <summary>
    /// Drops every line and clears discount settings; scaleFactor goes back to 1.
    /// </summary>
    internal void ResetTotals()
    {
      entries.Clear();
      foreach (horTaxTotalEntry e in this) e.ResetAll();
      totalTax = 0;
      totalAmount = 0;
      lineBaseTotal = 0;
      lineBaseTotal2 = 0;
      discountableBase = 0;
      discountableBase2 = 0;
      discountRate = 0;
      discountAmount = 0;
      appliedDiscount = 0;
      discountMode = 0;
      discountValue = 0;
      scaleFactor = 1;
    }


    /// <summary>
    /// Keeps lines, discount mode and value and scaleFactor, and clears only what a full recompute
    /// rebuilds.
    /// </summary>
    private void ResetComputedTotals()
    {
      foreach (horTaxTotalEntry e in this) e.ResetComputed();
      totalTax = 0;
      totalAmount = 0;
      lineBaseTotal = 0;
      lineBaseTotal2 = 0;
      discountableBase = 0;
      discountableBase2 = 0;
      discountRate = 0;
      discountAmount = 0;
      appliedDiscount = 0;
    }
    /// <summary>
    /// Adds a line's two base amounts, and adds them to the discountable sums too when A is set.
    /// </summary>
    internal void AccumulateTotals(bool A, decimal a, decimal b)
    {
      lineBaseTotal += a;
      lineBaseTotal2 += b;
      if (A)
      {
        discountableBase += a;
        discountableBase2 += b;
      }
    }
    /// <summary>
    /// Overwrites totals and discount settings directly, without touching lines or the per-tax
    /// entries.
    /// </summary>
    internal void SetTotals(decimal A, decimal v, InvoiceDiscountMode r, double t, double o)
    {
      discountMode = r;
      discountValue = t;
      scaleFactor = o;
      totalTax = A;
      totalAmount = v;
    }
    /// <summary>
    /// Recomputes by unit cost, whereas SetDiscountAndRecalculate uses the inclusive path.
    /// </summary>
    internal void SetDiscount(InvoiceDiscountMode A, double v)
    {
      discountMode = A;
      discountValue = v;
      Recalculate();
    }
    internal void SetScaleFactor(double A, bool skipRecalculate)
    {
      // Setting the same value does nothing, so no recompute is done.
      if (scaleFactor==A) return;
      scaleFactor = A;
      if (!skipRecalculate)
        Recalculate();
    }

    /// <summary>
    /// Percentage 10 on a discountable base of 200 gives 20 and rate 0.1. If the discount exceeds
    /// the base (e.g. 50 against 40) or the base is 0, the rate is 1 and the whole discountable
    /// base2 is taken.
    /// </summary>
    private void CalculateDiscount()
    {
      discountRate = 0;
      discountAmount = 0;
      appliedDiscount = 0;
      if (discountValue>0)
      {
        switch (discountMode)
        {
          case InvoiceDiscountMode.Amount:
            discountAmount = (decimal)discountValue;
            break;
          case InvoiceDiscountMode.Percentage:
            discountAmount = (decimal)discountValue*discountableBase/100;
            break;
        }
        if (discountableBase<discountAmount || discountableBase==0)
        {
          discountRate = 1;
          appliedDiscount = discountableBase2;
        }
        else
        {
          if (calcMode==hoeTaxCalcMode.Order || discountMode==InvoiceDiscountMode.Percentage)
          {
            //rate basierend auf discountableBase berechnen
            discountRate = discountAmount/discountableBase;
            appliedDiscount = discountRate*discountableBase2;
          }
          else
          {
            //rate basierend auf discountableBase2 berechnen
            appliedDiscount = discountAmount;
            discountRate = discountableBase2 > decimal.Zero ? discountAmount/discountableBase2 : decimal.Zero;
          }
        }
      }
      totalAmount = Math.Round(lineBaseTotal2-appliedDiscount,CurrencyDecimals.DisplayDigits);
    }
    /// <summary>
    /// With a true and a discount present, a non-manual entry is corrected at its average rate rr
    /// for the gap between the recorded unit discounts and discountRate times the undiscounted
    /// base. This covers lines left at an older rate by an incremental update. Example: amount 9 on
    /// base 90, reserve 10, base 100 at rate 0.1 gives 9.
    /// </summary>
    private void CalculateTotalTax(bool a)
    {
      totalTax = 0;
      foreach (horTaxTotalEntry a1 in this)
      {
        if (a && discountRate!=0 && !a1.isManual && a1.computedAmount!=0 && a1.computedBaseAmt!=0)
        {
          decimal rr = a1.computedAmount/a1.computedBaseAmt;
          decimal tt = Math.Round(a1.manualReserve*discountRate,CurrencyDecimals.CostDigits);
          totalTax += Math.Round(a1.computedAmount + (a1.computedReserve - tt)* rr,CurrencyDecimals.DisplayDigits);
          continue;
        }
        totalTax += a1.Amount;
      }
    }
    /// <summary>
    /// A mode change always recomputes through the inclusive path.
    /// </summary>
    internal void SetCalcMode(hoeTaxCalcMode A)
    {
      calcMode = A;
      RecalculateAll();
    }
    internal void Recalculate()
    {
      ResetComputedTotals();
      foreach (TaxCalcLine e in entries.Values) e.ComputeBaseAmounts();
      CalculateDiscount();
      foreach (TaxCalcLine e in entries.Values) e.ComputeTaxes();
      CalculateTotalTax(false);
    }
    /// <summary>
    /// Only this line's taxes are recomputed; other lines keep their earlier amounts, which
    /// CalculateTotalTax(true) corrects for the new rate.
    /// </summary>
    internal bool UpdateLineAndReport(int A, int a, double v, double t, decimal o, bool t1)
    {
      decimal old = totalAmount;
      decimal old2 = totalTax;
      TaxCalcLine e = GetOrCreateLine(A, a, v, t, o, t1, true);
      e.ComputeBaseAmounts();
      CalculateDiscount();
      e.ComputeTaxes();
      CalculateTotalTax(true);
      return (old != totalAmount || old2 != totalTax);
    }
    /// <summary>
    /// Stores inputs only; they take effect at the next Recalculate or RecalculateAll.
    /// </summary>
    internal void SetLine(int A, int a, double v, double t, decimal o, bool t2)
    {
      GetOrCreateLine(A, a, v, t, o, t2, false);
    }
    /// <summary>
    /// With B set, the old contributions are taken out first. A changed item tax ID then gets a
    /// fresh line, so the slots match the new tax set.
    /// </summary>
    private TaxCalcLine GetOrCreateLine(int A, int a, double v, double t, decimal o, bool t2, bool B)
    {
      TaxCalcLine e = entries[A] as TaxCalcLine;
      if (e!=null)
      {
        if (B)
        {
          e.ReleaseTaxAmounts();
          e.RevertBaseAmounts();
        }
        if (e.LineId!=a) 
        {
          e = new TaxCalcLine(this,A,a);
          entries[A] = e;
        }
      }
      else
      {
        e = new TaxCalcLine(this,A,a);
        entries[A] = e;
      }
      e.SetInputs(v,t,o,t2);
      return e;
    }
    /// <summary>
    /// An unknown ID does nothing. The line is removed from the table only after its amounts have
    /// been taken out of the totals.
    /// </summary>
    internal void RemoveLine(int A)
    {
      TaxCalcLine e = entries[A] as TaxCalcLine;
      if (e==null) return;
      e.ReleaseTaxAmounts();
      e.RevertBaseAmounts();
      CalculateDiscount();
      CalculateTotalTax(true);
      entries.Remove(A);
    }
    /// <summary>
    /// Returns 1 for a negative total, 2 for a zero total with every quantity zero, 3 when the
    /// discount exceeds the discountable base, and 5 when, under the advanced tax system, the
    /// entries' BaseAmt sum differs from the total; otherwise it returns 0.
    /// </summary>
    internal int GetNegativeAdjustmentCode()
    {
      if (totalAmount < decimal.Zero)
        return 1;
      if (totalAmount == decimal.Zero && AllQuantitiesZero())
        return 2;
      if (discountValue > 0.0 && discountableBase < discountAmount)
        return 3;
      if (((SessionRMS)BRule.Session).Store.TaxSystem == TaxSystemEnum.Advanced)
      {
        decimal num = new decimal(0);
        foreach (horTaxTotalEntry horTaxTotalEntry in this)
          num += horTaxTotalEntry.BaseAmt;
        if (num != totalAmount)
          return 5;
      }
      return 0;
    }
    /// <summary>
    /// Same checks as GetNegativeAdjustmentCode, except that code 1 is for a positive total.
    /// </summary>
    internal int GetPositiveAdjustmentCode()
    {
      if (totalAmount > decimal.Zero)
        return 1;
      if (totalAmount == decimal.Zero && AllQuantitiesZero())
        return 2;
      if (discountValue > 0.0 && discountableBase < discountAmount)
        return 3;
      if (((SessionRMS)BRule.Session).Store.TaxSystem == TaxSystemEnum.Advanced)
      {
        decimal num = new decimal(0);
        foreach (horTaxTotalEntry horTaxTotalEntry in this)
          num += horTaxTotalEntry.BaseAmt;
        if (num != totalAmount)
          return 5;
      }
      return 0;
    }

    /// <summary>
    /// True when there are no lines.
    /// </summary>
    private bool AllQuantitiesZero()
    {
      foreach (TaxCalcLine e in entries.Values)
      {
        if (e.Quantity!=0) return false;
      }
      return true;
    }

    internal void SetDiscountAndRecalculate(InvoiceDiscountMode A, double v)
    {
      discountMode = A;
      discountValue = v;
      RecalculateAll();
    }
    internal void SetScaleFactorAndRecalculate(double A, bool skipRecalculate)
    {
      if (scaleFactor==A) return;
      scaleFactor = A;
      if (!skipRecalculate)
        RecalculateAll();
    }

    /// <summary>
    /// Same order as Recalculate, for lines set through the amount-based inputs.
    /// </summary>
    internal void RecalculateAll()
    {
      ResetComputedTotals();
      foreach (TaxCalcLine e in entries.Values) e.ComputeBaseAmountsInclusive();
      CalculateDiscount();
      foreach (TaxCalcLine e in entries.Values) e.ComputeTaxesInclusive();
      CalculateTotalTax(false);
    }
    /// <summary>
    /// Incremental counterpart of RecalculateAll for one line. It returns true if the total amount
    /// or the total tax changed.
    /// </summary>
    internal bool UpdateLineWithDiscountAndReport(int A, int v, double o, double r1, decimal t, decimal a, double aa, bool r2)
    {
      decimal old = totalAmount;
      decimal old2 = totalTax;

      TaxCalcLine e = GetOrCreateLineWithDiscount(A,v,o,r1,t,a,aa,r2,true);
      e.ComputeBaseAmountsInclusive();
      CalculateDiscount();
      e.ComputeTaxesInclusive();
      CalculateTotalTax(true);
      return (old != totalAmount || old2 != totalTax);
    }
    internal void SetLineWithDiscount(int A, int v, double o, double r, decimal t, decimal a, double aa, bool b)
    {
      GetOrCreateLineWithDiscount(A,v,o,r,t,a,aa,b,false);
    }
    /// <summary>
    /// Same lookup and release rules as GetOrCreateLine, but it stores a separate unit amount and a
    /// line discount rate.
    /// </summary>
    private TaxCalcLine GetOrCreateLineWithDiscount(int A, int v, double o, double r, decimal t, decimal a, double aa, bool ra, bool b)
    {
      TaxCalcLine e = entries[A] as TaxCalcLine;
      if (e!=null)
      {
        if (b)
        {
          e.ReleaseTaxAmounts();
          e.RevertBaseAmounts();
        }
        if (e.LineId!=v) 
        {
          e = new TaxCalcLine(this,A,v);
          entries[A] = e;
        }
      }
      else
      {
        e = new TaxCalcLine(this,A,v);
        entries[A] = e;
      }
      e.SetInputsWithAmount(o,r,t,a,aa,ra);
      return e;
    }
  }
}
