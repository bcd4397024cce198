/*
 * Defines search-preview shapes. SearchPreviewModel holds a display flag and preview groups, and
 * each group has a type, a title and SuggestModelDetail entries. An entry carries two texts, an
 * image, a link and an item count.
 */
using System.Collections.Generic;

namespace ApiModels
{
    public class SearchPreview
    {
        public string Type { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Items is an IEnumerable, so it may be a lazy sequence that runs again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<SuggestModelDetail> Items { get; set; }
    }

    public class SearchPreviewModel
    {

        public bool ShowLinkPreviews { get; set; }

        public IEnumerable<SearchPreview> Previews { get; set; }

    }

    public class SuggestModelDetail
    {
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        /// <summary>
        /// ItemCount is a long, so it can hold counts beyond the int range.
        /// </summary>
        public long ItemCount { get; set; }
    }
}
