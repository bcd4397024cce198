/*
 * Builds absolute HTTPS addresses for the site's API and its images, and turns search links into
 * search parameters and selected facets. Every address starts from GetBaseApiAddress, which reads
 * the stored API address when none is given. The image helpers pick one of an image's URLs by
 * size, with fallbacks, and use a default logo when nothing is found. Search parsing decodes the
 * link, then tries a keyword query, a "/search/" path and a "/catsearch/" path, in that order.
 * GetQueryParams splits the query string for both keyword and facet lookups. UpdateSavedSettings
 * stores and persists site settings on a background task and then hands them to a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using ApiModels;
using SolriDex.Models;

namespace SolriDex.Helpers
{
    public static class SiteHelper
    {
        /// <summary>
        /// Captures the text that follows "/search/", up to the next '/' or '?'.
        /// </summary>
        private static readonly Regex StandardSearchRegex = new Regex(@"\/search\/([^\/?]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the digits between "/catsearch/" and the next '/'. The trailing slash is
        /// required, so "/catsearch/12" on its own does not match.
        /// </summary>
        private static readonly Regex CatSearchRegex = new Regex(@"\/catsearch\/([\d]+)\/", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Selects which of an image's URLs _GetImageUrl tries first. Small has no switch case
        /// there and goes straight to the small-then-medium fallback.
        /// </summary>
        private enum ImageSizePreferences { Small, Medium, Large };

        /// <summary>
        /// This path is relative to the API host, and callers prefix it with GetBaseApiAddress.
        /// </summary>
        public const string DefaultItemImageUrl = "/ecomm_images/logo.gif";


        public static string GetBaseApiAddress(string apiAddress = null)
        {
            if (string.IsNullOrEmpty(apiAddress))
            {
                apiAddress = StorageHelper.GetApiAddress();  // Grab from storage settings
            }


            string subdomain = "";
            if (apiAddress.ToLower().StartsWith("p3431-"))
            {
                subdomain = ApiAccess.DEBUGURL;
            }
            else
            {
                subdomain = apiAddress;
            }
            return "https://" + subdomain ;

        }

        /// <summary>
        /// When the stored address has that same prefix, the image is a fixed path named by the
        /// category UID. Otherwise the master image list is used if it has entries, else the
        /// subcategory images, taking the first image at medium size.
        /// </summary>
        public static string GetCategoryImageUrl(CategoryNode category)
        {
            if (StorageHelper.GetApiAddress().ToLower().StartsWith("p3431-"))
            {
                return GetBaseApiAddress()+ $"/ecomm_images/categories/{category.UID}.jpg";

            }
            return GetMediumImageUrl(category.MasterImage != null && category.MasterImage.Count() > 0 ? category.MasterImage : category.SubCatImage);
        }

        /// <summary>
        /// A null or empty path yields the default logo. Any other path is appended to the base
        /// address unchanged, so it needs its own leading '/'.
        /// </summary>
        internal static string GetImageFromUrl(string imageUrl)
        {
            
            string imgUrl = "";
            if (imageUrl.IsNullOrEmpty())
            {
                imgUrl = GetBaseApiAddress() + DefaultItemImageUrl;
            }
            else
            {
                imgUrl = GetBaseApiAddress() + imageUrl;
            }
            return imgUrl;
        }

        public static string GetSmallImageUrl(ImageDetailStructure image)
        {
             return GetImageUrl(image, ImageSizePreferences.Small, false);
        }

        public static string GetSmallImageUrl(IEnumerable<ImageDetailStructure> imageList)
        {
            // Only the first image in the list is used, and a null or empty list falls through to
            // the default logo.
            return GetImageUrl(imageList?.FirstOrDefault(), ImageSizePreferences.Small, false);
        }

        public static string GetMediumImageUrl(ImageDetailStructure image)
        {
             return GetImageUrl(image, ImageSizePreferences.Medium, false);
        }

        public static string GetMediumImageUrl(IEnumerable<ImageDetailStructure> imageList)
        {
            return GetImageUrl(imageList?.FirstOrDefault(), ImageSizePreferences.Medium, false);
        }

        /// <summary>
        /// useNoImage is inverted into nullIfNotFound. With true (the default) the method falls
        /// back to the logo; with false it returns null when the image has no usable URL.
        /// </summary>
        public static string GetLargeImageUrl(ImageDetailStructure image, bool useNoImage = true)
        {
             return GetImageUrl(image, ImageSizePreferences.Large, !useNoImage);
        }

        public static string GetLargeImageUrl(IEnumerable<ImageDetailStructure> imageList)
        {
            return GetImageUrl(imageList?.FirstOrDefault(), ImageSizePreferences.Large, false);
        }

        private static string GetImageUrl(ImageDetailStructure image, ImageSizePreferences sizePreference, bool nullIfNotFound = false)
        {
            string url = null;
            if (image != null)
            {
                string urlString = _GetImageUrl(image, sizePreference);
                if (!urlString.IsNullOrEmpty())
                {
                    if (urlString.ToLower().StartsWith("http"))
                    {
                        //Mixed Content: an insecure image requested from a page loaded over HTTPS should also be served over HTTPS.
                        url = "https" + urlString.Substring(urlString.IndexOf("://"));
                    }
                    else
                    {
                        url = GetBaseApiAddress() + urlString;
                    }
                }
            }
            // When nullIfNotFound is set, the url stays null or empty here instead of becoming the
            // logo.
            if (url.IsNullOrEmpty() && !nullIfNotFound)
            {
                url = GetBaseApiAddress() + DefaultItemImageUrl;
            }
            return url.IfNullOrEmpty(() => null);
        }

        /// <summary>
        /// Large tries the large URL, then the medium one. Medium tries medium, then large. Small,
        /// or either of the other cases when it finds nothing, tries small and then medium. If all
        /// of these are empty, the image's RelativePath is the last fallback.
        /// </summary>
        private static string _GetImageUrl(ImageDetailStructure image, ImageSizePreferences sizePreference)
        {

            string imgSource = "";
            switch (sizePreference)
            {
                case ImageSizePreferences.Large:
                    {
                        if (!image.LargeImageURL.IsNullOrEmpty())
                        {
                            imgSource = image.LargeImageURL;
                        }
                        else if (!image.MediumImageURL.IsNullOrEmpty())
                        {
                            imgSource = image.MediumImageURL;
                        }
                        break;
                    }
                case ImageSizePreferences.Medium:
                    {
                        if (!image.MediumImageURL.IsNullOrEmpty())
                        {
                            imgSource = image.MediumImageURL;
                        }
                        else if (!image.LargeImageURL.IsNullOrEmpty())
                        {
                            imgSource = image.LargeImageURL;
                        }
                        break;
                    }
            }
            // This branch runs for Small directly, and for Large or Medium only when neither of
            // their two URLs was set.
            if (sizePreference == ImageSizePreferences.Small || imgSource.IsNullOrEmpty())
            {
                if (!image.SmallImageURL.IsNullOrEmpty())
                {
                    imgSource = image.SmallImageURL;
                }
                else if (!image.MediumImageURL.IsNullOrEmpty())
                {
                    imgSource = image.MediumImageURL;
                }
            }
            return imgSource.IfNullOrEmpty(image.RelativePath);
        }

        /// <summary>
        /// The facet value is read from the query part and percent-decoded, so "%5B%5D" becomes
        /// "[]". An empty string is returned when no facet parameter is present.
        /// </summary>
        public static string GetDecodedFacetJsonString(string searchString)
        {
            if (!searchString.IsNullOrEmpty() && searchString.Contains("facet="))
            {
                var queryParams = GetQueryParams(searchString);
                if (queryParams.ContainsKey("facet"))
                {
                    return Uri.UnescapeDataString(queryParams["facet"]);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The returned params always carry the configured page size. detail receives a readable
        /// category name only for three-piece "/catsearch/" links, and stays empty in every other
        /// case.
        /// </summary>
        public static SearchItemsParams GetSearchParamsFromString(string searchString, out string detail)
        {
            detail = string.Empty;
            // Decoding first lets the later checks see plain '/', '?' and '=' characters even when
            // the link arrives percent-encoded.
            searchString = System.Web.HttpUtility.UrlDecode(searchString);
            SearchItemsParams searchParams = new SearchItemsParams() { ResultsPerPage = App.AppConfig.SearchResultsPerPage };
            // This check is case-insensitive, as is the dictionary lookup, so "Keyword=" also
            // matches.
            if (searchString.ToLower().Contains("keyword="))
            {
                var queryParams = GetQueryParams(searchString);
                if (queryParams.ContainsKey("keyword"))
                {
                    searchParams.Keyword = queryParams["keyword"];
                }
            }
            else if (StandardSearchRegex.IsMatch(searchString))
            {
                searchParams.Keyword = GetValueFromRegex(StandardSearchRegex, searchString);
            }
            else if (CatSearchRegex.IsMatch(searchString))
            {
                // The piece indices assume the link starts at "/catsearch/". "/catsearch/12/"
                // splits into ["catsearch","12"] and sets CategoryId to 12.
                // "/catsearch/12/red-shoes?p=1" gives three pieces and sets only detail, to "Red
                // Shoes", leaving CategoryId unset.
                string[] linkPieces = searchString.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (linkPieces.Length == 3)
                {
                    detail = linkPieces[2];
                    if (detail.Contains('?'))
                    {
                        detail = detail.Split('?')[0];
                    }
                    detail = CleanDetail(detail);
                }
                else if (linkPieces.Length >= 2)
                {
                    // Convert.ToInt64 throws FormatException if this piece is not numeric.
                    searchParams.CategoryId = Convert.ToInt64(linkPieces[1]);
                }
            }

            return searchParams;
        }

        /// <summary>
        /// Hyphens become spaces and empty words are dropped, so runs of spaces collapse. Each word
        /// then gets an uppercase first letter and a lowercase rest: "red--SHOES" becomes "Red
        /// Shoes".
        /// </summary>
        private static string CleanDetail(string detail)
        {
            //capitalize first letter of each word
            detail = detail.Replace('-', ' ');
            detail = string.Join(" ", detail.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Substring(0, 1).ToUpper() + (s.Length > 1 ? s.Substring(1).ToLower() : string.Empty)));
            return detail;
        }

        /// <summary>
        /// Returns group 1 of the first match. A null or empty input, or no match, gives an empty
        /// string.
        /// </summary>
        private static string GetValueFromRegex(Regex regex, string input)
        {
            if (!input.IsNullOrEmpty())
            {
                if (regex.IsMatch(input))
                {
                    var match = regex.Match(input);
                    if (match.Groups.Count > 0)
                    {
                        // Group 1 is the text captured after "/search/". It stops at the first
                        // '/' or '?', so spaces and hyphens are kept.
                        return match.Groups[1].Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes everything after the first '?', or the whole string when there is none, and splits
        /// it on '&amp;'. Only pieces with exactly one '=' are kept, so
        /// "a/b?keyword=red&amp;flag&amp;x=1=2" yields just keyword=red. Keys compare
        /// case-insensitively and values are not decoded. A repeated key makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetQueryParams(string searchString)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            string[] urlPieces = searchString.Substring(searchString.IndexOf('?') + 1).Split(new char[] { '&' });
            foreach (string urlPiece in urlPieces)
            {
                string[] keyValPair = urlPiece.Split(new char[] { '=' });
                if (keyValPair.Length == 2)
                {
                    queryParams.Add(keyValPair[0], keyValPair[1]);
                }
            }
            return queryParams;
        }

        /// <summary>
        /// The facet JSON is an array of string arrays, where index 1 is the facet name and index 2
        /// a value. Index 0 is ignored, and each inner array needs at least three entries. Values
        /// that share a name (compared case-sensitively) merge into one SelectedFacet in order of
        /// first appearance: [["x","Color","Red"],["x","Color","Blue"]] gives Color with Red and
        /// Blue. The method returns null when no facet JSON is present or the array is empty.
        /// </summary>
        public static IEnumerable<SelectedFacet> GetFacetsFromString(string appActionDetail)
        {
            string facetJson = GetDecodedFacetJsonString(appActionDetail);
            if (!facetJson.IsNullOrEmpty())
            {
                List<SelectedFacet> selectedFacets = null;
                string[][] selectedFacetArrays = JsonConvert.DeserializeObject<string[][]>(facetJson);
                if (selectedFacetArrays.Count() > 0)
                {
                    selectedFacets = new List<SelectedFacet>();
                    foreach (string[] facetArr in selectedFacetArrays)
                    {
                        var selectedFacet = selectedFacets.Find(f => f.FacetName == facetArr[1]);
                        if (selectedFacet != null)
                        {
                            // FacetValue is replaced with a new list that has the value added,
                            // rather than appended to in place.
                            var newValues = selectedFacet.FacetValue.ToList();
                            newValues.Add(facetArr[2]);
                            selectedFacet.FacetValue = newValues;
                        }
                        else
                        {
                            selectedFacets.Add(new SelectedFacet()
                            {
                                FacetName = facetArr[1],
                                FacetValue = new List<string>() { facetArr[2] }
                            });
                        }
                    }

                    return selectedFacets;
                }
            }

            return null;
        }

        /// <summary>
        /// The method returns before the work runs, and the task is not returned, so callers can
        /// neither await it nor see its exceptions. Settings come from the argument, else the API,
        /// else storage.
        /// </summary>
        public static void UpdateSavedSettings(Action<ApiModels.Settings> settingsFunc, ApiModels.Settings settings = null)
        {
            Task.Run(async () =>
            {
                settings = settings ?? await ApiHelper.CurrentAccess.GetSiteSettings() ?? StorageHelper.GetSiteSettings(false);
                if (settings != null)
                {
                    StorageHelper.SetSiteSettings(settings);
                    await StorageHelper.PersistStorage();
                    // This callback runs on a thread-pool thread, and only after the settings have
                    // been stored and PersistStorage has completed.
                    settingsFunc?.Invoke(settings);
                }
            });
        }
    }
}
