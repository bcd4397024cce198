using SQLite;

namespace SolriDex.Helpers.Storage
{
    /// <summary>
    /// Represents a simple cross reference of one part with some others
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("simple_sku_xref_fav")]
    public class SimpleSkuFavoriteXref : SimpleSkuXref
    {
        #region Constructors

        /// <summary>
        /// SQLite-net's generic table and query calls need a public parameterless constructor to
        /// create favorite links read from simple_sku_xref_fav.
        /// </summary>
        public SimpleSkuFavoriteXref() : base()
        {
        }

        /// <summary>
        /// Inits a new instance with the given parent and part number.
        /// </summary>
        public SimpleSkuFavoriteXref(string parent, string partNo) : base(parent, partNo)
        {
        }

        #endregion Constructors
    }
}
