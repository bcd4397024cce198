/*
 * Turns a palette of named hex colors into a list of named Xamarin.Forms styles, installs that
 * list as the application's resource dictionary, and looks styles up by name. MergeStyles drives
 * the flow: it writes global color overrides into the shared palette, calls BuildStyles so each
 * setter reads the updated colors, patches setters of single styles from the remaining overrides,
 * then stores the list in _Styles and replaces Application.Current.Resources. GetStyle reads the
 * resources first and _Styles second, so that fallback depends on MergeStyles having run. The
 * color helpers map palette names to hex strings or Color values, with a fixed fallback.
 */
using ApiModels;
using System;
using System.Collections.Generic;
using System.Linq;
using SolriDex.Models;
using Xamarin.Forms;
using Style = Xamarin.Forms.Style;

namespace SolriDex.Helpers
{
    /// <summary>
    /// Static, so the palette overrides and the built style list are shared by the whole process:
    /// whatever MergeStyles last installed is what every later lookup sees. Styles are keyed by the
    /// ToString name of an enum member (LabelStyles, ButtonStyles, BackgroundStyles or Styles) or
    /// by one literal type name. Every lookup compares those names with exact, case-sensitive
    /// string equality.
    /// </summary>
    public static class StyleHelper
    {
        /// <summary>
        /// Scans DefaultColors in list order and returns the Value of the first entry whose Name
        /// equals key exactly. If no entry matches, or the first match has a null Value, the
        /// null-coalescing operator returns "#f0f0f0" instead. Example: with only Primary and White
        /// in the palette, key "Secondary" matches nothing and yields "#f0f0f0". Key "Primary"
        /// yields that entry's current Value, including any override SetDefaultColor wrote earlier.
        /// </summary>
        public static string GetDefaultColorString(string key) => DefaultColors.Where(c => c.Name == key).Select(c => c.Value).FirstOrDefault() ?? "#f0f0f0";
        /// <summary>
        /// The enum member's name becomes the lookup key, so Colors.PrimaryDark searches for an
        /// entry named "PrimaryDark". A palette entry takes part only if its Name is spelled and
        /// cased exactly like the enum member.
        /// </summary>
        public static string GetDefaultColorString(Colors key) => GetDefaultColorString(key.ToString());
        /// <summary>
        /// Parses the resolved string with Color.FromHex on every call; nothing is cached, so the
        /// next call reflects any change to the palette. Palette Values reach FromHex unchanged, so
        /// they must be in a hex form FromHex accepts.
        /// </summary>
        public static Color GetDefaultColor(string key) => Color.FromHex(GetDefaultColorString(key));
        /// <summary>
        /// Same as the string overload, with the enum member name as the key. Most color setters in
        /// BuildStyles use this form, which is what lets palette overrides reach them.
        /// </summary>
        public static Color GetDefaultColor(Colors key) => GetDefaultColor(key.ToString());

        /// <summary>
        /// Holds the list from the most recent MergeStyles call, in BuildStyles order, and stays
        /// null until that first call. GetStyle turns to it only when the resource dictionary lacks
        /// the name. Calling Find on it while it is still null throws a NullReferenceException, so
        /// that fallback path needs MergeStyles to have run first.
        /// </summary>
        private static List<KeyValuePair<string, Style>> _Styles { get; set; }

        /// <summary>
        /// Overwrites the Value of the first palette entry whose Name equals key. The DefaultColor
        /// object inside App.AppConfig.DefaultColors is changed in place, so every reader of that
        /// list sees the new value, not just this class. An unknown key is ignored rather than
        /// added, so overrides can only change colors the palette already lists.
        /// </summary>
        private static void SetDefaultColor(string key, string value)
        {
            // Uses the same first-match rule as GetDefaultColorString, so if names are duplicated,
            // the entry written here is the same one later read.
            var selectedColor = DefaultColors.Where(c => c.Name == key).FirstOrDefault();
            // FirstOrDefault yields null when nothing matches; this check turns an unknown key
            // into a silent no-op.
            if (selectedColor != null)
            {
                // The value is stored as given. If it is null, later lookups of this name fall
                // back to "#f0f0f0" through GetDefaultColorString.
                selectedColor.Value = value;
            }
        }

        /// <summary>
        /// Each typed overload converts the enum member to its name and delegates to
        /// GetStyle(string). For example, GetLabelStyle(LabelStyles.LabelWhite) looks up
        /// "LabelWhite". A typed alias and the GetStyle overload for the same enum return the same
        /// result.
        /// </summary>
        public static Style GetButtonStyle(ButtonStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Label styles in BuildStyles mostly set only the text color, taken from the palette at
        /// build time.
        /// </summary>
        public static Style GetLabelStyle(LabelStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Background styles target VisualElement and set the background color, so they can be
        /// applied to any visual element.
        /// </summary>
        public static Style GetBackgroundStyle(BackgroundStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Styles members cover the screen-specific entries such as TopNav, Card or DialogTitle.
        /// This enum has no separate GetXxxStyle alias.
        /// </summary>
        public static Style GetStyle(Styles style) => GetStyle(style.ToString());
        /// <summary>
        /// Equivalent to GetButtonStyle; both reduce to the member name.
        /// </summary>
        public static Style GetStyle(ButtonStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Equivalent to GetLabelStyle; both reduce to the member name.
        /// </summary>
        public static Style GetStyle(LabelStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Equivalent to GetBackgroundStyle; both reduce to the member name.
        /// </summary>
        public static Style GetStyle(BackgroundStyles style) => GetStyle(style.ToString());
        /// <summary>
        /// Resolution order is the current application resources first, then _Styles. After
        /// MergeStyles the resources hold every built style under the same keys, so the first
        /// branch normally answers. The list matters only if the resources were replaced elsewhere
        /// or lack the key. A name found in neither place returns null, because Find on the list
        /// yields a default pair whose Value is null.
        /// </summary>
        public static Style GetStyle(string name)
        {
            // Checking Resources for null keeps ContainsKey from being called on a missing
            // dictionary. In that case the method goes straight to the list fallback.
            if (Application.Current.Resources != null && Application.Current.Resources.ContainsKey(name))
            {
                // The as cast yields null when the key holds something other than a Style. The
                // method then returns that null without trying _Styles.
                return (Application.Current.Resources[name] as Style);
            }
            // Find returns the first pair with an equal key. If two entries shared a name, the
            // earlier one in BuildStyles order would be returned here.
            return _Styles.Find(s => s.Key == name).Value;
        }
        /// <summary>
        /// Returns the live list instance, not a copy, so changes a caller makes to it alter what
        /// GetStyle falls back to. It is null before the first MergeStyles call.
        /// </summary>
        public static List<KeyValuePair<string, Style>> GetAll() => _Styles;

        /// <summary>
        /// Applies overrides of two kinds, told apart by IsGlobalColorStyle. Global color entries
        /// rewrite palette colors and so affect every style built from those colors. Other entries
        /// patch setters of one named style only. The order of steps matters: palette overrides
        /// must land before BuildStyles, which reads each color once while constructing its
        /// setters, and per-style patches must follow it, since they edit those freshly built
        /// setters. Calling this again rebuilds every style: global overrides persist in the shared
        /// palette, but earlier per-style patches do not.
        /// </summary>
        public static void MergeStyles(IEnumerable<ApiModels.Style> stylesToApply)
        {
            // Filled separately and assigned at the end, so the application resources switch to
            // the new set in one assignment rather than being emptied and refilled in place.
            ResourceDictionary styles = new ResourceDictionary();
            // Entries with no attributes are filtered out here, so FirstOrDefault on the next line
            // always finds an element. Only the first attribute's Value is used; its Key and any
            // further attributes are ignored. The style Key must equal a palette Name. For
            // example, a global entry with Key "Primary" and first attribute Value "#123456" sets
            // the Primary color to "#123456".
            foreach(var globalColor in stylesToApply.Where(s => s.IsGlobalColorStyle && s.Attributes.Count() > 0))
            {
                // SetDefaultColor ignores names missing from the palette, so a global entry for an
                // unknown color changes nothing.
                SetDefaultColor(globalColor.Key, globalColor.Attributes.FirstOrDefault().Value);
            }
            // Built after the palette pass, so each GetDefaultColor call inside reads the
            // overridden values. Continuing the example, the LabelPrimary text color setter now
            // holds Color.FromHex("#123456"). Colors written as literals in BuildStyles do not
            // come from the palette and are unaffected by global overrides. These include hex
            // strings, Color.Red, Color.Gray, Color.FromRgba and the FromHex calls.
            var buildStyles = BuildStyles();
            // Walks all overrides again in their given order. If two entries name the same style
            // and property, the later one's value is what remains in the setter.
            foreach(var style in stylesToApply)
            {
                // Skips global entries, which the first pass already handled, and entries with no
                // attributes, which have nothing to apply.
                if (!style.IsGlobalColorStyle && style.Attributes.Count() > 0)
                {
                    // Matches the override's Key against the built style names: enum member names
                    // such as "LabelPrimary", or the literal "Xamarin.Forms.Button". When nothing
                    // matches, Find returns a default pair whose Key and Value are both null.
                    var pair = buildStyles.Find(s => s.Key == style.Key);
                    // The null test on Value alone rules out the default pair from an unmatched
                    // Find. An override naming a style BuildStyles does not produce is therefore
                    // ignored.
                    if (!pair.Key.IsNullOrEmpty() && pair.Value != null)
                    {
                        // Each attribute is read as a property name and a value to apply to this
                        // one style.
                        foreach (var attr in style.Attributes)
                        {
                            // Matches attr.Key against the bindable property's PropertyName, for
                            // example "TextColor" for Label.TextColorProperty or "BackgroundColor"
                            // for VisualElement.BackgroundColorProperty. ToList copies only the
                            // references, so the Setter found is the object the Style itself
                            // holds, and editing it changes the style. Find returns the first
                            // match, so when a style holds two setters for one property, only the
                            // first is updated.
                            var setter = pair.Value.Setters.ToList().Find(s => attr.Key == s.Property.PropertyName);
                            // Attributes naming a property the style has no setter for are
                            // dropped. This pass never adds setters, so it can only change values
                            // BuildStyles already set. Styles built with no setters, such as
                            // SettingsStack, ItemSpec or CreditCardHeading, cannot be changed this
                            // way.
                            if (setter != null)
                            {
                                // Replaces whatever BuildStyles put in the setter with the
                                // attribute's Value. Continuing the example, an override with Key
                                // "LabelPrimary" and an attribute with Key "TextColor" and Value
                                // "#abcdef" swaps the Color built from the palette for "#abcdef"
                                // in that one style. Other styles using the Primary color keep
                                // "#123456".
                                setter.Value = attr.Value;
                            }
                        }
                    }
                }
            }
            // Copies every built pair into the new dictionary under its name. Keys across
            // BuildStyles must stay distinct for each one to get its own slot.
            foreach(var style in buildStyles)
            {
                // Uses the same string GetStyle receives, so its first branch finds these entries
                // directly.
                styles.Add(style.Key, style.Value);
            }
            // Stored before the resources are replaced. Both hold the same Style objects, so
            // either lookup path in GetStyle returns the same instance for a given name.
            _Styles = buildStyles;
            // Replaces the whole application dictionary. Anything it held before, including styles
            // from an earlier call, is no longer reachable through Application.Current.Resources.
            Application.Current.Resources = styles;
        }

        /// <summary>
        /// Read through App.AppConfig on every access rather than copied. SetDefaultColor therefore
        /// edits the entries App.AppConfig itself holds, and any other code reading that list sees
        /// the overrides.
        /// </summary>
        private static List<DefaultColor> DefaultColors => App.AppConfig.DefaultColors;

        /// <summary>
        /// One palette entry: a Name matched against Colors enum member names, and a hex Value
        /// passed to Color.FromHex. Lookups find entries by exact Name equality, and the first
        /// match wins.
        /// </summary>
        public class DefaultColor
        {
            /// <summary>
            /// Leaves Name and Value null. A null Name matches no non-null key, so such an entry is
            /// not found by any lookup made with an enum member name.
            /// </summary>
            public DefaultColor()
            {
            }

            /// <summary>
            /// Stores both values as given, without checking the name against the Colors enum or
            /// the value's hex form.
            /// </summary>
            public DefaultColor(string name, string value)
            {
                Name = name;
                Value = value;
            }

            /// <summary>
            /// Chains to the string constructor with the member's name, so new
            /// DefaultColor(Colors.White, v) gets Name "White". That is the same string
            /// GetDefaultColorString(Colors.White) searches for.
            /// </summary>
            public DefaultColor(Colors color, string value) : this(color.ToString(), value)
            {

            }

            /// <summary>
            /// Compared with exact string equality, so spelling and case must match the enum
            /// member.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Settable because SetDefaultColor writes overrides into it in place; lookups read it
            /// each time rather than caching it.
            /// </summary>
            public string Value { get; set; }
        }


        /// <summary>
        /// Creates a fresh list of new Style objects on each call, resolving every palette color at
        /// construction time. Setters hold the resulting values, not links to the palette, so
        /// palette changes made after a build do not reach styles already built. Each entry's name
        /// is the ToString of an enum member, matching what the typed GetStyle overloads look up.
        /// Setter values mix Color objects, raw hex strings, numbers, Thickness, LayoutOptions and
        /// enum values, and MergeStyles may later replace any of them.
        /// </summary>
        private static List<KeyValuePair<string, Style>> BuildStyles()
        {
            // The first entry is keyed by the full type name "Xamarin.Forms.Button", the key
            // Xamarin.Forms uses for an implicit style. Once installed in the resources, it
            // applies to Buttons without being named; all other entries are explicit styles
            // fetched by name. Entries that test Device.RuntimePlatform pick their value once,
            // when the list is built. These are CardBorderDanger, CardBorderInfo,
            // CardBackgroundIOS, CustCodeSelector and WhiteBackgroundIOSFix. For example,
            // CardBorderDanger gets Thickness(-10,-10,0,-10) on iOS and Thickness(-15,-15,0,-15)
            // elsewhere, and CardBackgroundIOS takes the LightGray palette color on iOS and White
            // otherwise.
            var styles = new List<KeyValuePair<string, Style>>{
                new KeyValuePair<string, Style>

                ("Xamarin.Forms.Button",new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter { Property = Button.TextColorProperty, Value = GetDefaultColorString(Colors.White) },
                        new Setter { Property = Button.FontSizeProperty, Value = 16 }
                    }
                }),

                //Default white label
                new KeyValuePair<string, Style>

                (LabelStyles.LabelWhite.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>

                (LabelStyles.LabelPrimary.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Primary) }
                    }
                }),


                new KeyValuePair<string, Style>

                (LabelStyles.LabelSecondary.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Secondary) }
                    }
                }),

                new KeyValuePair<string, Style>

                (LabelStyles.LabelTertiary.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Tertiary) }
                    }
                }),


                new KeyValuePair<string, Style>

                (LabelStyles.LabelGray.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextGray) }
                    }
                }),

                new KeyValuePair<string, Style>

                (LabelStyles.LabelLightGray.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.LightGray) }
                    }
                }),



                new KeyValuePair<string, Style>

                (LabelStyles.LabelMediumGray.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                    }
                }),

                new KeyValuePair<string, Style>

                (LabelStyles.LabelDarkGray.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.DarkGray) }
                    }
                }),


                new KeyValuePair<string, Style>

                (LabelStyles.LabelDarkerGray.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.DarkerGray) }
                    }
                }),


                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundWhite.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                    }
                }),
                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundLightGray.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.LightGray) },
                    }
                }),
                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundMediumGray.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundBlack.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Black) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundPrimary.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundPrimaryDark.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.PrimaryDark) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundSecondary.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Secondary) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundTertiary.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Tertiary) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundDarkGray.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.DarkGray) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundDarkerGray.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.DarkerGray) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundGray.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) },
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonPrimary.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.ButtonPrimary) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonSecondary.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.ButtonSecondary) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonTertiary.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.ButtonTertiary) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonTransparentBlack.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = Color.FromRgba(0,0,0,0.45) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonWhite.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.Black) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonDarkerGray.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.DarkerGray) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonDarkGray.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.DarkGray) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonMediumGray.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.Black) }
                    }
                }),

                new KeyValuePair<string, Style>(ButtonStyles.ButtonDanger.ToString(),new Style(typeof(Button))
                {
                    Setters =
                    {
                       new Setter { Property = Button.BackgroundColorProperty, Value = GetDefaultColor(Colors.TextDanger) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundSuccess.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.BackgroundSuccess) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundSuccessDark.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.TextSuccess) },
                    }
                }),

                new KeyValuePair<string, Style>(LabelStyles.LabelSuccess.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextSuccess) }
                    }
                }),

                new KeyValuePair<string, Style>(LabelStyles.LabelInfo.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextInfo) }
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundInfo.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.BackgroundInfo) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundInfoDark.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.BackgroundInfoDark) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundDanger.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.BackgroundDanger) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundDangerDark.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.TextDanger) },
                    }
                }),

                new KeyValuePair<string, Style>(BackgroundStyles.BackgroundDangerDarker.ToString(),new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.BackgroundDangerDark) },
                    }
                }),

                new KeyValuePair<string, Style>(LabelStyles.LabelDanger.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextDanger) }
                    }
                }),

                new KeyValuePair<string, Style>(LabelStyles.LabelError.ToString(),new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextError) }
                    }
                }),

                new KeyValuePair<string, Style>(Styles.TopNav.ToString(), new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) },
                        new Setter {Property = VisualElement.HeightRequestProperty, Value = 60 }
                    }
                }),

                new KeyValuePair<string, Style>(Styles.SettingsTitle.ToString(), new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = Label.MarginProperty, Value = new Thickness(15,20) },
                        new Setter {Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextGray) },
                        new Setter {Property = Label.FontSizeProperty, Value = 12 },
                        new Setter {Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter {Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Primary) }
                    }
                }),

                new KeyValuePair<string, Style>(Styles.SettingsStack.ToString(),new Style(typeof(VisualElement))),

                new KeyValuePair<string, Style>(Styles.SettingsGrid.ToString(), new Style(typeof(VisualElement))
                {
                    Setters =
                    {
                        new Setter {Property = Layout.PaddingProperty, Value = new Thickness(15,10) }
                    }
                }),

               new KeyValuePair<string, Style>(Styles.CategoryLabel.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter {Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Black) },
                       new Setter {Property = Label.FontSizeProperty, Value = 11 }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CategoryBox.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter{Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SignInButton.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.ButtonPrimary) },
                        new Setter {Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FiltersTab.ToString(), new Style(typeof(Grid))
               {
                   Setters =
                   {
                       new Setter { Property=VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuGrid.ToString(), new Style(typeof(Grid))
               {
                   Setters =
                   {
                       new Setter { Property=VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property=Grid.PaddingProperty, Value = new Thickness(15,15,15,0) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuDescLabel.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.FontSizeProperty, Value = 16 },
                       new Setter { Property = Label.FontAttributesProperty, Value = "Bold" }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuItemCode.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Label.FontSizeProperty, Value = 10 },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuPricing.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.TextColorProperty, Value = Color.Red },
                       new Setter { Property = Label.FontSizeProperty, Value = 14 }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuUom.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.TextColorProperty, Value = Color.Gray },
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(5,0,0,0) },
                       new Setter { Property = Label.FontSizeProperty, Value = 14},
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuQtyStepper.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.WidthRequestProperty, Value = 35 },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.Black) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuQtyEntry.ToString(), new Style(typeof(Entry))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.WidthRequestProperty, Value = 50 },
                       new Setter { Property = VisualElement.HeightRequestProperty, Value = 35 },
                       new Setter { Property = Entry.TextColorProperty, Value = GetDefaultColor(Colors.Black) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.QtyBoxGray.ToString(), new Style(typeof(BoxView))
               {
                   Setters =
                   {
                       new Setter { Property = BoxView.ColorProperty, Value = GetDefaultColor(Colors.DarkGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuAddToCart.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.WidthRequestProperty, Value = 140 },
                       new Setter { Property = Grid.MarginProperty, Value = new Thickness(0,0,0,5) },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = "#3a4144" },
                       new Setter { Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Button.FontSizeProperty, Value = 14 },
                       new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.AddToFavoritesButton.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.ButtonPrimary) },
                       new Setter { Property = VisualElement.HeightRequestProperty, Value = 20 },
                       new Setter { Property = Button.FontSizeProperty, Value = 8 },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuDetailAddToCart.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter { Property = Button.BackgroundColorProperty, Value = "#eb4141" },
                       new Setter { Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Button.FontSizeProperty, Value = 14 },
                       new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuDetailBlock.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15,20) },
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-15,0) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.SkuDetailTitle.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.FontSizeProperty, Value = 14},
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(0,0,0,5)},
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Black)}
                   }
               }),

               new KeyValuePair<string, Style>(Styles.ItemSpec.ToString(), new Style (typeof(StackLayout))),

               new KeyValuePair<string, Style>(Styles.CartHeader.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.FontSizeProperty, Value = 16}
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartCheckoutButton.ToString(), new Style(typeof(Button))
               {
                   Setters =
                   {
                       new Setter { Property = Button.FontSizeProperty, Value = 16 },
                       new Setter { Property = Button.BackgroundColorProperty, Value = GetDefaultColor(Colors.ButtonTertiary) },
                       new Setter { Property = Button.TextColorProperty, Value = GetDefaultColor(Colors.White)}
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartItemDesc.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = "#f1f1f1" },
                       new Setter { Property = Grid.PaddingProperty, Value = new Thickness(5) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartItemGrid.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Grid.MarginProperty, Value = new Thickness(5) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartEstimate.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = Grid.MarginProperty, Value = new Thickness(-5,10) },
                       new Setter { Property = Grid.PaddingProperty, Value = new Thickness(10,20) },
                       new Setter { Property = Grid.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartShippingTaxCalc.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                      new Setter { Property = VisualElement.BackgroundColorProperty, Value = "#e3e4e6" },
                      new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10,5) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartShippingTaxCalcLabel.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.TextColorProperty, Value = "#999ba2" },
                       new Setter { Property = Label.FontSizeProperty, Value = 12 }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CartNoteButton.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CheckoutHeaderLabel.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = "#525a61" },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10) },
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0,0,0,10) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CheckoutAddress.ToString(), new Style(typeof(ContentView))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.LightGray) },
                       new Setter { Property = ContentView.PaddingProperty, Value = new Thickness(10)},
                       new Setter { Property = ContentView.MarginProperty, Value = new Thickness(0,2)}
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CheckoutEstimate.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-5,10) },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15,20) },
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CheckoutReviewBlock.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-5,10)},
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10)},
                       new Setter { Property = StackLayout.SpacingProperty, Value = 0 },
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.LightGray) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CheckoutReviewBlockHeading.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(5) },
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-5,-5,-5,0) },
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FavoritesCatLabel.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10,5)},
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0,0,0,-8)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FavoritesCatList.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(1,1,1,6)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FavoritesCatItemSelected.ToString(), new Style(typeof(Grid))
               {
                   Setters =
                   {
                       new Setter { Property = Grid.PaddingProperty, Value = new Thickness(8)},
                       new Setter { Property = Grid.RowSpacingProperty, Value = 0 },
                       new Setter { Property = Grid.MarginProperty, Value = new Thickness(0,0,0,-5)},
                       new Setter { Property = Grid.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FavoritesCatItem.ToString(), new Style(typeof(Grid))
               {
                   Setters =
                   {
                       new Setter { Property = Grid.PaddingProperty, Value = new Thickness(8)},
                       new Setter { Property = Grid.RowSpacingProperty, Value = 0 },
                       new Setter { Property = Grid.MarginProperty, Value = new Thickness(0,0,0,-5)},
                       new Setter { Property = Grid.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.FavoriteCategoryList.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15,6)},
                       new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                       new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CreditCardForm.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0,10) },
                       new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.LightGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CreditCardHeading.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardTitlePrimary.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(8)},
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-10)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.PrimaryDark) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardTitleSecondary.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(8)},
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(-10)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.Secondary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardTitleLabelPrimary.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(10,10,0,0)},
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.White)},
                       new Setter { Property = Label.FontSizeProperty, Value = 18 },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.PaypalForm.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15)},
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(10)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.Card.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter { Property = Frame.MarginProperty, Value = new Thickness(12,5) },
                       new Setter { Property = Frame.PaddingProperty, Value = new Thickness(10) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardTitle.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(5,10,5,5) },
                       new Setter { Property = Label.FontSizeProperty, Value = 18 },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardBody.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = Layout.PaddingProperty, Value = new Thickness(5)},
                   }
               }),

               new KeyValuePair<string, Style>(Styles.AnonymousSigninImage.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.WidthRequestProperty, Value = 40 },
                       new Setter { Property = Frame.CornerRadiusProperty, Value = 20 },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.PrimaryDark) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MyAccountTitle.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.PrimaryDarker) },
                       new Setter { Property = Layout.PaddingProperty, Value = new Thickness(15,10) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MyAccountStack.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.White)},
                       new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0)}
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MyAccountGrid.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = Layout.PaddingProperty, Value = new Thickness(15,10) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MyAccountTable.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = Grid.ColumnSpacingProperty, Value = 5 },
                       new Setter { Property = Grid.RowSpacingProperty, Value = 5 }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MyAccountTableHeader.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                      new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.ProfileTitle.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = Label.FontSizeProperty, Value = 10 },
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(0,0,0,-5) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.InvoiceDetailIcon.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter { Property = Frame.WidthRequestProperty, Value = 40 },
                       new Setter { Property = Frame.HeightRequestProperty, Value = 40 },
                       new Setter { Property = Frame.CornerRadiusProperty, Value = 20 },
                       new Setter { Property = Frame.BackgroundColorProperty, Value = GetDefaultColor(Colors.Tertiary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogContainer.ToString(), new Style (typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogTitle.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(15,10) },
                       new Setter { Property = Label.FontSizeProperty, Value = 18 },
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Black) },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogTitlePrimary.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                        new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15,10)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogTitlePrimaryDark.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15,10)},
                       new Setter { Property = StackLayout.BackgroundColorProperty, Value = GetDefaultColor(Colors.PrimaryDarker) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogTitlePrimaryLabel.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = Label.FontSizeProperty, Value = 18 },
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.White) },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogBody.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(15) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogFooter.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                       new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(5) },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogButtonStack.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                       new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(5,0) },
                       new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10,8) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.DialogButton.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center},
                       new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center},
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.Primary) },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                       new Setter { Property = Label.FontSizeProperty, Value = 13 },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.ListTitleLabel.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.MarginProperty, Value = new Thickness(15,20)},
                       new Setter { Property = Label.TextColorProperty, Value = GetDefaultColor(Colors.TextGray)},
                       new Setter { Property = Label.FontSizeProperty, Value = 12 },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardBorderPrimary.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = View.MarginProperty, Value = new Thickness(-15,-15,0,-15) },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardBorderDanger.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = View.MarginProperty, Value = Device.RuntimePlatform == Device.iOS ? new Thickness(-10,-10,0,-10) : new Thickness(-15,-15,0,-15) },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.TextDanger) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardBorderInfo.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = View.MarginProperty, Value = Device.RuntimePlatform == Device.iOS ? new Thickness(-10,-10,0,-10) : new Thickness(-15,-15,0,-15) },
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.TextInfo) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CardBackgroundIOS.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? GetDefaultColor(Colors.LightGray) : GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.ContactUsIcon.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter {Property = VisualElement.WidthRequestProperty, Value = 60 },
                       new Setter {Property = VisualElement.HeightRequestProperty, Value = 60 },
                       new Setter {Property = Frame.CornerRadiusProperty, Value = 30 },
                       new Setter {Property = VisualElement.BackgroundColorProperty, Value = GetDefaultColor(Colors.Primary) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.CustCodeSelector.ToString(), new Style(typeof(StackLayout))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? Color.FromHex("DDDDDD") : GetDefaultColor(Colors.MediumGray) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.WhiteBackgroundIOSFix.ToString(), new Style(typeof(VisualElement))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = Device.RuntimePlatform == Device.iOS ? GetDefaultColor(Colors.LightGray) : GetDefaultColor(Colors.White) }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MessageInfo.ToString(), new Style(typeof(Frame))
               {
                   Setters =
                   {
                       new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("f1fafe") },
                       new Setter { Property = Frame.PaddingProperty, Value = new Thickness(10) },
                       new Setter { Property = Frame.MarginProperty, Value = new Thickness(5,10) },
                       new Setter { Property = Frame.HorizontalOptionsProperty, Value = LayoutOptions.Start }
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MessageInfoLabel.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("417fb2") },
                       new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                   }
               }),

               new KeyValuePair<string, Style>(Styles.MessageInfoText.ToString(), new Style(typeof(Label))
               {
                   Setters =
                   {
                       new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("6898c1") },
                   }
               }),



           };

            // This order is the order in which MergeStyles adds entries to the resource dictionary
            // and the order GetAll exposes. Find-based lookups take the first entry with a given
            // name, so the order only matters where names repeat.
            return styles;

        }
    }
}
