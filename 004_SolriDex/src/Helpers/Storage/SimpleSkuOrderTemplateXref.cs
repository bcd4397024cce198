using SQLite;

namespace SolriDex.Helpers.Storage
{
    /// <summary>
    /// Represents a simple cross reference of one part with some others
    /// </summary>
    [Preserve(AllMembers = true)]
    [Table("simple_sku_xref_order_template")]
    public class SimpleSkuOrderTemplateXref : SimpleSkuXref
    {
        #region Constructors

        /// <summary>
        /// SQLite-net needs this parameterless constructor to build rows from
        /// simple_sku_xref_order_template; Preserve keeps the linker from stripping it when no app
        /// code calls it.
        /// </summary>
        public SimpleSkuOrderTemplateXref() : base()
        {
        }

        /// <summary>
        /// Inits a new instance with the given parent and part number.
        /// </summary>
        public SimpleSkuOrderTemplateXref(string parent, string partNo) : base(parent, partNo)
        {
        }

        #endregion Constructors
    }
}
