namespace LANNOLOR.Amelia.Tools.ProfilePlotUI.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up the panel's localized strings.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("LANNOLOR.Amelia.Tools.ProfilePlotUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups
        /// using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up a localized string similar to The path has {0} elements. Drawing it may take a while. Draw it?.
        /// </summary>
        internal static string ProfilePlotLongPathPattern
        {
            get { return ResourceManager.GetString("ProfilePlotLongPathPattern", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to No flags are set on the map. Set flags at the start and the end of the profile first..
        /// </summary>
        internal static string ProfilePlotNoFlag
        {
            get { return ResourceManager.GetString("ProfilePlotNoFlag", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to No path was found between the flags..
        /// </summary>
        internal static string ProfilePlotPathFailure
        {
            get { return ResourceManager.GetString("ProfilePlotPathFailure", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to Profile Plot.
        /// </summary>
        internal static string ProfilePlotToolTitle
        {
            get { return ResourceManager.GetString("ProfilePlotToolTitle", resourceCulture); }
        }
    }
}
