/*
 * Extension helpers used across the app: dialog factories for views, null-tolerant string tests
 * and slicing, HTTP response and JSON reading, exception logging, address conversion and
 * multi-line formatting, HTML tag stripping, link checks, two-way AutoMapper setup and list
 * popping. Response reading, deserialization and mapping catch their own exceptions and return the
 * default value instead of throwing. Many helpers build on each other: IfNullOrEmpty and ScrubHtml
 * use IsNullOrEmpty, and GetResponseObject goes through Objectify and Log.
 */
using ApiModels;
using CustomAlertDialogs;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolriDex.Helpers;
using SolriDex.Models.Popup;
using Xamarin.Forms;

namespace SolriDex
{
    public static class ExtensionMethods
    {
        public static InputDialogBase<T> GetInputAlertDialog<T>(this ContentView view)
        {
            return new InputDialogBase<T>(view);
        }

        /// <summary>
        /// The view is converted with "as", so a view that is not a PopupViewBase reaches the
        /// dialog constructor as null; the other IPopupView overloads below do the same.
        /// </summary>
        public static InputDialogBase<T> GetInputAlertDialog<T>(this IPopupView view)
        {
            return new InputDialogBase<T>(view as Views.Popup.PopupViewBase);
        }

        public static AlertDialogBase GetAlertDialog(this ContentView view)
        {
            return new AlertDialogBase(view);
        }

        public static AlertDialogBase GetAlertDialog(this IPopupView view)
        {
            return new AlertDialogBase(view as Views.Popup.PopupViewBase);
        }

        public static LockedAlertDialogBase GetLockedAlertDialog(this IPopupView view)
        {
            return new LockedAlertDialogBase(view as Views.Popup.PopupViewBase);
        }

        public static LockedDialogBase GetLockedDialog(this ContentView view)
        {
            return new LockedDialogBase(view);
        }

        public static ConfirmDialogBase GetConfirmDialog(this ContentView view)
        {
            return new ConfirmDialogBase(view);
        }

        #region String Helpers

        public static bool IsNullOrEmpty(this string input)
        {
            return String.IsNullOrEmpty(input);
        }

        public static bool IsNullOrWhiteSpace(this string input)
        {
            return String.IsNullOrWhiteSpace(input);
        }

        /// <summary>
        /// Case-insensitive comparison under the invariant culture that treats two nulls as equal:
        /// "ABC" against "abc" is true, null against null is true, and null against "a" is false.
        /// </summary>
        public static bool InvariantEquals(this string left, string right)
        {
            if (left != null)
            {
                return left.Equals(right, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                return right == null;
            }
        }

        /// <summary>
        /// Falls back to option only when input is null or empty; whitespace-only input such as " "
        /// is kept.
        /// </summary>
        public static string IfNullOrEmpty(this string input, string option)
        {
            if (!input.IsNullOrEmpty())
            {
                return input;
            }

            return option;
        }

        /// <summary>
        /// The fallback delegate runs only when input is null or empty, so a costly default is
        /// computed only when it is needed.
        /// </summary>
        public static string IfNullOrEmpty(this string input, Func<string> option)
        {
            if (!input.IsNullOrEmpty())
            {
                return input;
            }

            return option();
        }

        /// <summary>
        /// Runs result only for a non-empty input; otherwise it returns string.Empty rather than
        /// null.
        /// </summary>
        public static string IfNotNullOrEmpty(this string input, Func<string> result)
        {
            if (!input.IsNullOrEmpty())
            {
                return result();
            }

            return string.Empty;
        }
        #endregion

        #region extract Left/Right from a string, avoid argument errors
        /// <summary>
        /// Returns the last count characters, or the whole string when it is not longer than count:
        /// "abcdef".Right(2) gives "ef" and "ab".Right(5) gives "ab". Input must not be null.
        /// </summary>
        public static string Right(this string input, int count)
        {
            if (input.Length > count)
            {
                return input.Substring(input.Length - count);
            }

            return input;
        }

        /// <summary>
        /// Returns the first count characters, or the whole string when it is short enough:
        /// "abcdef".Left(2) gives "ab".
        /// </summary>
        public static string Left(this string input, int count)
        {
            if (input.Length > count)
            {
                return input.Substring(0, count);
            }

            return input;
        }

        /// <summary>
        /// Removes every occurrence of removeString.
        /// </summary>
        public static string Remove(this string input, string removeString)
        {
            return input.Replace(removeString, string.Empty);
        }
        #endregion

        /// <summary>
        /// Reads the body as text and deserializes it as T. Failures, including failures while
        /// reading the content, are logged and give default(T), so callers must handle a null
        /// result.
        /// </summary>
        public static async Task<T> GetResponseObject<T>(this HttpResponseMessage response)
        {
            try
            {
                return (await response.Content.ReadAsStringAsync()).Objectify<T>();
            }
            catch (Exception ex)
            {
                ex.Log(nameof(ExtensionMethods), nameof(GetResponseObject));
            }

            return default(T);
        }

        #region Exception Handling
        /// <summary>
        /// Forwards to ExceptionHelper with the class and method name as context; notes defaults to
        /// empty.
        /// </summary>
        public static void Log(this Exception ex, string className, string methodName, string notes = "")
        {
            ExceptionHelper.LogException(ex, className, methodName, notes);
        }
        public static void LogInternal(this Exception ex)
        {
            ExceptionHelper.LogInternalException(ex);
        }
        #endregion

        #region Object Mapping
        /// <summary>
        /// A null input maps to null. An empty or null Country becomes "US"; every other field is
        /// copied straight across.
        /// </summary>
        public static AddressInfo ToAddressInfo(this CheckoutAddressInfo address)
        {
            if (address != null)
            {
                return new AddressInfo
                {
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    City = address.City,
                    Country = address.Country.IfNullOrEmpty("US"),
                    Name = address.Name,
                    Phone = address.Phone,
                    State = address.State,
                    Zip = address.Zip,
                    ID = address.ID,
                    IsResidential = address.IsResidential,
                    ShipRoute = address.ShipRoute,
                    ShipToID = address.ShipToID,
                    Taxable = address.Taxable,
                };
            }

            return null;
        }

        /// <summary>
        /// The reverse of ToAddressInfo, except that Country is copied unchanged and IsDefault is
        /// always false.
        /// </summary>
        public static CheckoutAddressInfo ToCheckoutAddressInfo(this AddressInfo address)
        {
            if (address != null)
            {
                return new CheckoutAddressInfo
                {
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    City = address.City,
                    Country = address.Country,
                    Name = address.Name,
                    Phone = address.Phone,
                    State = address.State,
                    Zip = address.Zip,
                    IsDefault = false,
                    ID = address.ID,
                    IsResidential = address.IsResidential,
                    ShipRoute = address.ShipRoute,
                    ShipToID = address.ShipToID,
                    Taxable = address.Taxable,
                };
            }

            return null;
        }

        /// <summary>
        /// A pickup branch has no Address2, Country, ShipRoute or Taxable, so those stay at their
        /// defaults. BranchID serves as both ID and ShipToID, and the address is never residential.
        /// </summary>
        public static CheckoutAddressInfo ToCheckoutAddressInfo(this PickupLocations address)
        {
            if (address != null)
            {
                return new CheckoutAddressInfo
                {
                    Address1 = address.Address1,
                    City = address.City,
                    Name = address.BranchName,
                    Phone = address.Phone,
                    State = address.State,
                    Zip = address.Zip,
                    IsDefault = false,
                    ID = address.BranchID,
                    IsResidential = false,
                    ShipToID = address.BranchID,
                };
            }

            return null;
        }

        public static CheckoutAddressInfo ToCheckoutAddressInfo(this SelectedAddressInput address)
        {
            if (address != null)
            {
                return new CheckoutAddressInfo
                {
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    City = address.City,
                    Country = address.Country,
                    Name = address.Name,
                    Phone = address.Phone,
                    State = address.State,
                    Zip = address.Zip,
                    IsDefault = false,
                    ID = address.ID,
                    IsResidential = address.IsResidential,
                    ShipRoute = address.ShipRoute,
                    ShipToID = address.ShipToID,
                    Taxable = address.Taxable,
                };
            }

            return null;
        }

        /// <summary>
        /// Builds the lines Name, an optional company, Address1, an optional Address2, then "City
        /// State, Zip". With Name "A", Address1 "1 Main", no company or Address2, City "X", State
        /// "Y" and Zip "9", the result is "A\n1 Main\nX Y, 9". A null address gives an empty
        /// string.
        /// </summary>
        public static string FormatAddressMultiline(this AddressInfo address, string companyName = "")
        {
            var fullAddress = "";

            if (address != null)
            {
                fullAddress =
                    $"{address.Name}\n" +
                    $"{(companyName.IsNullOrEmpty() ? "" : companyName + "\n")}" +
                    $"{address.Address1}" +
                    $"{(address.Address2.IsNullOrEmpty() ? "" : "\n" + address.Address2)}\n" +
                    $"{address.City} {address.State}, {address.Zip}";
            }


            // Trim drops the leading newline left over when Name is empty.
            return fullAddress.Trim();
        }

        /// <summary>
        /// Same layout and rules as the AddressInfo overload.
        /// </summary>
        public static string FormatAddressMultiline(this CheckoutAddressInfo address, string companyName = "")
        {
            var fullAddress = "";

            if (address != null)
            {
                fullAddress =
                    $"{address.Name}\n" +
                    $"{(companyName.IsNullOrEmpty() ? "" : companyName + "\n")}" +
                    $"{address.Address1}" +
                    $"{(address.Address2.IsNullOrEmpty() ? "" : "\n" + address.Address2)}\n" +
                    $"{address.City} {address.State}, {address.Zip}";
            }


            return fullAddress.Trim();
        }

        /// <summary>
        /// Same layout and rules as the AddressInfo overload.
        /// </summary>
        public static string FormatAddressMultiline(this OrderInfoAddressInfoViewModel address, string companyName = "")
        {
            var fullAddress = "";

            if (address != null)
            {
                fullAddress =
                    $"{address.Name}\n" +
                    $"{(companyName.IsNullOrEmpty() ? "" : companyName + "\n")}" +
                    $"{address.Address1}" +
                    $"{(address.Address2.IsNullOrEmpty() ? "" : "\n" + address.Address2)}\n" +
                    $"{address.City} {address.State}, {address.Zip}";
            }


            return fullAddress.Trim();
        }
        #endregion

        #region Comparators
        /// <summary>
        /// True when the sequence holds at least one of the needles; passing no needles gives
        /// false.
        /// </summary>
        public static bool Contain<T>(this IEnumerable<T> haystack, params T[] needles)
        {
            foreach (var needle in needles)
            {
                if (haystack.Contains(needle))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any needle is a substring of haystack; passing no needles gives false.
        /// </summary>
        public static bool Contains(this string haystack, params string[] needles)
        {
            foreach (var needle in needles)
            {
                // The string's own Contains(string) wins overload resolution over this extension,
                // so this is a plain substring test and does not recurse.
                if (haystack.Contains(needle))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Serialization/Deserialization
        /// <summary>
        /// Returns default on any Json.NET failure, after logging the exception with empty class
        /// and method names.
        /// </summary>
        public static T Objectify<T>(this string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception ex)
            {
                ex.Log("", "");
                return default;
            }
        }

        /// <summary>
        /// A null source gives default(T) without calling the mapper; mapping exceptions are
        /// swallowed and also give default(T).
        /// </summary>
        public static T MapTo<T>(this Object sourceObj)
        {
            try
            {
                return sourceObj == null ? default(T) : App.Mapper.Map<T>(sourceObj);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
                return default(T);
            }
        }
        #endregion

        #region HtmlScrubbing

        /// <summary>
        /// Matches any run from '&lt;' to the next '&gt;', so "&lt;b&gt;Hi&lt;/b&gt;" becomes "Hi";
        /// a lone '&lt;' with no closing '&gt;' is kept.
        /// </summary>
        static Regex HtmlScrubber = new Regex(@"<[^>]+>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Null or empty input gives string.Empty, never null.
        /// </summary>
        public static string ScrubHtml(this string input)
        {
            var results = string.Empty;

            if (!input.IsNullOrEmpty())
            {
                results = HtmlScrubber.Replace(input, "");
            }

            return results;
        }

        #endregion

        #region LinkMethods
        public static bool IsValidLink(this ItemLink link)
        {
            return link != null
                        && !link.LinkName.IsNullOrEmpty()
                        && (!link.LinkLocation.IsNullOrEmpty()
                                && (link.LinkLocation.ToLower().StartsWith("http") || link.LinkLocation.Contains('.')));
        }
        #endregion

        #region AutoMapper
        /// <summary>
        /// Registers both mapping directions in one call and returns both expressions, so each
        /// direction can still be configured separately.
        /// </summary>
        public static (AutoMapper.IMappingExpression<Type1, Type2> Type1_To_Type2, AutoMapper.IMappingExpression<Type2, Type1> Type2_to_Type1) CreateTwoWayMap<Type1, Type2>(this AutoMapper.IMapperConfigurationExpression cfg)
        {
            var map_TypeA_To_TypeB = cfg.CreateMap<Type1, Type2>();
            var map_TypeB_To_TypeA = cfg.CreateMap<Type2, Type1>();

            return (map_TypeA_To_TypeB, map_TypeB_To_TypeA);
        }
        #endregion

        #region ListOrderingHelpers
        /// <summary>
        /// Removes and returns the item at index, or the last item when index is negative (the
        /// default is -1). For [a, b, c], Pop() gives c and Pop(0) gives a. A null or empty list
        /// gives default(T); an index past the end throws from ElementAt.
        /// </summary>
        public static T Pop<T>(this List<T> list, int index = -1)
        {
            T item = default(T);
            if (list != null && list.Count() > 0)
            {
                index = index >= 0 ? index : list.Count() - 1;

                item = list.ElementAt(index);
                list.RemoveAt(index);
            }

            return item;
        }
        #endregion

        /// <summary>
        /// Display text for a queue type; values without a case get an empty string.
        /// </summary>
        public static string GetFriendlyName(this QueueTypes type)
        {
            switch (type)
            {
                case QueueTypes.QuickCheckout:
                    return "Quick Checkout";
                case QueueTypes.AddToCart:
                    return "Add To Cart";
                default:
                    return string.Empty;
            }
        }
    }
}
