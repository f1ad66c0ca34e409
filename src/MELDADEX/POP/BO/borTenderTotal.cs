/*
 * Carries one set of tender totals for a batch and store as plain values behind the ITenderTotals
 * contract. Every property reads or writes its backing field with no checks or calculations, so
 * amounts, counts and IDs are stored exactly as assigned, negatives included. Nothing here derives
 * the shift or new amounts from the opening and closing ones, so callers set each value
 * themselves.
 */
namespace MELDADEX.POP.BO
{
    using System;

    using MELDADEX.APP.Core.Shared.Contracts;

    public class borTenderTotal : ITenderTotals
    {
        int _BatchNumber;
        int _StoreID;
        int _ID;
        int _TenderID;
        TenderType _TenderType;
        /// <summary>
        /// The opening and closing amounts each come as a base value and a New value, and each of
        /// those has a Foreign counterpart. Every decimal here starts at 0 until it is set.
        /// </summary>
        decimal _Open;
        decimal _NewOpeningAmount;
        decimal _OpenForeign;
        decimal _NewOpenForeignAmount;
        decimal _Close;
        decimal _NewClosingAmount;
        decimal _CloseForeign;
        decimal _NewCloseForeignAmount;
        /// <summary>
        /// Typed as object, so any value can be stored and comes back as the same value. Callers
        /// must cast it to the type they stored.
        /// </summary>
        object _TimeStamp;
        decimal _Shift;
        decimal _ShiftForeign;
        decimal _ShiftRoundingError;
        int _Count;
        /// <summary>
        /// As a Guid struct, it reads as Guid.Empty until assigned.
        /// </summary>
        Guid _SyncGuid;

    #region Accessors
        public int BatchNumber
        {
            get { return this._BatchNumber; }
            set { this._BatchNumber = value; }
        }

        public int StoreID
        {
            get { return this._StoreID; }
            set { this._StoreID = value; }
        }

        public int ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }

        public int TenderID
        {
            get { return this._TenderID; }
            set { this._TenderID = value; }
        }

        public TenderType TenderType
        {
            get { return this._TenderType; }
            set { this._TenderType = value; }
        }

        public decimal Open
        {
            get { return this._Open; }
            set { this._Open = value; }
        }

        public decimal NewOpeningAmount
        {
            get { return this._NewOpeningAmount; }
            set { this._NewOpeningAmount = value; }
        }

        public decimal OpenForeign
        {
            get { return this._OpenForeign; }
            set { this._OpenForeign = value; }
        }

        public decimal NewOpenForeignAmount
        {
            get { return this._NewOpenForeignAmount; }
            set { this._NewOpenForeignAmount = value; }
        }

        public decimal Close
        {
            get { return this._Close; }
            set { this._Close = value; }
        }

        public decimal NewClosingAmount
        {
            get { return this._NewClosingAmount; }
            set { this._NewClosingAmount = value; }
        }

        public decimal CloseForeign
        {
            get { return this._CloseForeign; }
            set { this._CloseForeign = value; }
        }

        public decimal NewCloseForeignAmount
        {
            get { return this._NewCloseForeignAmount; }
            set { this._NewCloseForeignAmount = value; }
        }

        public object TimeStamp
        {
            get { return this._TimeStamp; }
            set { this._TimeStamp = value; }
        }

        public decimal Shift
        {
            get { return this._Shift; }
            set { this._Shift = value; }
        }

        public decimal ShiftForeign
        {
            get { return this._ShiftForeign; }
            set { this._ShiftForeign = value; }
        }

        /// <summary>
        /// Stored as its own value, separate from Shift and ShiftForeign, so setting those does not
        /// update it.
        /// </summary>
        public decimal ShiftRoundingError
        {
            get { return this._ShiftRoundingError; }
            set { this._ShiftRoundingError = value; }
        }

        /// <summary>
        /// An int with no range check, so a count of 0 or a negative count is kept as given.
        /// </summary>
        public int Count
        {
            get { return this._Count; }
            set { this._Count = value; }
        }

        public Guid SyncGuid
        {
            get { return this._SyncGuid; }
            set { this._SyncGuid = value; }
        }
    #endregion
    }
}
