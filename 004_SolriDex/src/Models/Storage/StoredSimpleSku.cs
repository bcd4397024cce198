/*
 * SQLite row for a cached product, holding description variants, stock, previous-purchase and
 * purchase-multiple fields. PartNo is the primary key and the value GetPrimaryKey returns, so
 * there is at most one row per part number.
 */
using System;
using SQLite;
using SolriDex.Models.Storage.Base;

namespace SolriDex.Models.Storage
{
    public class StoredSimpleSku : IGetPrimaryKey
    {
        public String ItemID { get; set; }

        [PrimaryKey, Indexed]
        public string PartNo { get; set; }

        public String PartDesc { get; set; }

        public String CartDesc { get; set; }

        public String AppDesc { get; set; }

        public String CustomDesc { get; set; }

        public String RawPartDesc { get; set; }

        public Int32 ItemIndex { get; set; }

        public bool IsPreviousPurchase { get; set; }

        public bool InStock { get; set; }

        public Boolean UsePurchaseMultiplesValue { get; set; }

        public Int32 PurchaseMultiplesQty { get; set; }

        public string GetPrimaryKey()
        {
            return PartNo;
        }
    }
}
