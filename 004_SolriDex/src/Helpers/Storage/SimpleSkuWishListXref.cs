using SQLite;

namespace SolriDex.Helpers.Storage
{
    /// <summary>
    /// Represents a simple cross reference of one part with some others
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("simple_sku_xref_wishlist")]
    public class SimpleSkuWishListXref : SimpleSkuXref
    {
        #region Constructors

        /// <summary>
        /// SQLite-net creates each row it reads from simple_sku_xref_wishlist through this
        /// constructor, so it has to stay public and parameterless.
        /// </summary>
        public SimpleSkuWishListXref() : base()
        {
        }

        /// <summary>
        /// Inits a new instance with the given parent and part number.
        /// </summary>
        public SimpleSkuWishListXref(string parent, string partNo) : base(parent, partNo)
        {
        }

        #endregion Constructors
    }
}
