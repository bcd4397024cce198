using System;
using System.Linq;
using SolriDex.Helpers;

namespace SolriDex
{
    /// <summary>
    /// Chooses between the default AppConfig and a store-branded config found by reflection, so a
    /// themed build needs no code change here.
    /// </summary>
    public class ConfigLocator
    {
        /// <summary>
        /// Gets the app config.
        /// </summary>
        /// <returns>The app config.</returns>
        public static IAppConfig GetAppConfig()
        {
            AppConfig config = new AppConfig();
            // Scans every loaded assembly and takes the first concrete IAppConfigThemed type; with
            // several such types the one chosen depends on assembly and type order.
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                .Where(t => typeof(IAppConfigThemed).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .FirstOrDefault();

            if (type != null)
            {
                // The themed type needs a public parameterless constructor, or
                // Activator.CreateInstance throws.
                var newconfig = (IAppConfig)Activator.CreateInstance(type);
                //We have added new default colors to the base config, so we need to make sure there aren't any that aren't already in our theme config
                //If there are it's possible it just didn't get updated since the last time the build was run.
                foreach (var defaultColor in config.DefaultColors)
                {
                    // Names are compared exactly and case-sensitively, so a themed entry spelled
                    // differently from the default name adds a second entry rather than replacing
                    // it.
                    if (!newconfig.DefaultColors.Any(c => c.Name.Equals(defaultColor.Name)))
                    {
                        // Only missing names are appended; colours the theme already defines keep
                        // their themed value.
                        newconfig.DefaultColors.Add(defaultColor);
                    }
                }
                return newconfig;
            }
            else
            {
                // Without a themed type, the unthemed defaults are returned unchanged.
                return config;
            }
        }
    }
}
