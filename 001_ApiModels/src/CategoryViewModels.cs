/*
 * Plain data shapes for catalog categories, category detail pages, property display, image sets
 * and vendor details, with no logic beyond storing properties. CategoryNode forms a tree through
 * its Children collection. Several types share ImageDetailStructure for their images, so a change
 * to that class affects category nodes, headers and vendor details alike.
 */
using System.Collections.Generic;

namespace ApiModels
{
    /// <summary>
    /// Tree node for one category. Children nests further CategoryNode instances with no depth
    /// limit in this type, so code walking the tree must handle a null Children collection, which
    /// is what an unset property holds.
    /// </summary>
    public class CategoryNode
    {
        public string Name { get; set; }
        public int Level { get; set; }
        public string UID { get; set; }
        public string Parent { get; set; }
        public long Count { get; set; }
        public int SortOrder { get; set; }
        public bool MasterCategory { get; set; }
        public IEnumerable<CategoryNode> Children { get; set; }
        public IEnumerable<ImageDetailStructure> SubCatImage { get; set; }
        public IEnumerable<ImageDetailStructure> MasterImage { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string ItemCategoryID { get; set; }
        public string ShortDescription { get; set; }
    }
    public class CategoryHeader
    {
        public long CatID { get; set; }
        /// <summary>
        /// CatName stores its value through an explicit backing field instead of an auto-property,
        /// but reads and writes behave the same as the other properties.
        /// </summary>
        public string CatName
        {
            get { return _catName; }
            set { _catName = value; }
        }
        public string ShortDesc { get; set; }
        public string LongDesc { get; set; }
        public string ProductName { get; set; }
        public ImageDetailStructure PrimaryImage { get; set; }
        public string MetaKeywords { get; set; }
        public string MetaDescription { get; set; }
        public List<ItemLink> Links { get; set; }  
        public List<ImageDetailStructure> Images { get; set; }
        public List<UtilityObject> Classes { get; set; }
        public List<UtilityObject> UOMs { get; set; }
        public List<UtilityObject> MiscList { get; set; }
        public string Specs { get; set; }
        public bool HasImages { get; set; }
    
        /// <summary>
        /// Backing store for CatName; nothing else in the class reads or writes it.
        /// </summary>
        private string _catName;
    }
    public class ItemLink
    {
        public string LinkName { get; set; }
        public string LinkLocation { get; set; }
    }
    public class PropMgrDisplayModel
    {
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public bool HideFromFilters { get; set; }
        public bool HideFromSpecs { get; set; }
        public string FriendlyPropertyName { get; set; }
        public string PropNameValueCombo { get; set; }
    }
    /// <summary>
    /// Holds one image both as bare file names and as full URLs for each of four sizes, and nothing
    /// here ties the two forms together, so they can disagree if only one is set.
    /// </summary>
    public class ImageDetailStructure
    {
        public string AltTag { get; set; }
        public bool IsPrimary { get; set; }
        public string LargeImageNameOnly { get; set; }
        public string MediumImageNameOnly { get; set; }
        public string SmallImageNameOnly { get; set; }
        public string ThumbImageNameOnly { get; set; }
        public string LargeImageURL { get; set; }
        public string MediumImageURL { get; set; }
        public string SmallImageURL { get; set; }
        public string ThumbImageURL { get; set; }
        public string Name { get; set; }
        public string RelativePath { get; set; }
    }
    public class VendorDetail
    {
        public ImageDetailStructure ImageDetail { get; set; }
        public string ExternalLink { get; set; }
    }
}
