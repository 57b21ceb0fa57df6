namespace Calbevex.BELVIZA.Utilities
{
    using System;
    using System.Reflection;
    using System.Resources;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// This class will supply localized Strings and 
    ///     provide the Resource Manager
    /// </summary> 
    internal class SR
    {
        /// <summary>
        /// Set once by the static constructor and never reassigned, so every lookup in this class
        /// reads the same resource set.
        /// </summary>
        static private ResourceManager ResourceManager = null;

        /// <summary>
        /// Takes the first type in this assembly whose full name ends in "Strings" as the resource
        /// base name. If no such type exists, the type initializer fails and every use of SR
        /// throws.
        /// </summary>
        static SR()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            foreach (Type t in assembly.GetTypes())
            {
                if (t.FullName.EndsWith("Strings"))
                {
                    ResourceManager = new ResourceManager(t.FullName, assembly);
                    return;
                }
            }
            throw new Exception("No Resource found with Strings");
        }

        /// <summary>
        /// This method will return the localized string referenced by the stringID
        /// </summary> 
        public static string GetString(string stringID)
        {
            // Returns null when the ID is not in the resource set. The null goes back to the
            // caller after the error is logged.
            string localizedString = ResourceManager.GetString(stringID, Thread.CurrentThread.CurrentUICulture);
            if (string.IsNullOrEmpty(localizedString))
            {
                Log.WriteError(string.Format("Missing string resource: {0}.\nAssembly: {1}.", stringID,  Assembly.GetExecutingAssembly().FullName));
            }
            return localizedString;
        }

        /// <summary>
        /// If <code>text</code> is a string resource ID, the string
        /// resource is returned, otherwise <code>text</code> is returned.
        /// </summary>
        /// <returns>The string resource or <code>text</code>.</returns>
        /// <param name="text">A candidate string resource ID or hard coded text.</param>        
        public static string GetOrReturnString(string text)
        {            
            // Null, empty and whitespace-only text skips the lookup and comes back unchanged.
            if( !String.IsNullOrWhiteSpace(text) )
            {
                string localizedString = ResourceManager.GetString(text, Thread.CurrentThread.CurrentUICulture);
                // A missing or empty resource keeps the original text, so hard-coded captions pass
                // through as they are.
                if( !string.IsNullOrEmpty(localizedString) )
                {
                    text = localizedString;
                }
            }
            return text;
        }
    }


    /// <summary>
    /// This attribute class will be applied to all CategoryAttributes contained
    ///     within the user control.
    /// </summary>    
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string stringID)
            : base(stringID)
        {
        }

        /// <summary>
        /// Called by CategoryAttribute when the category is first read. The ID passed to the base
        /// constructor is used as the resource key.
        /// </summary>
        protected override string GetLocalizedString(string stringID)
        {
            return SR.GetString(stringID);
        }
    }


    /// <summary>
    /// This attribute class will be applied to all SRDefaultValueAttribute
    ///     contained in the base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDefaultValueAttribute : DefaultValueAttribute
    {
        /// <summary>
        /// The lookup runs when the attribute is constructed, so the default value follows the UI
        /// culture in effect at that moment.
        /// </summary>
        public SRDefaultValueAttribute(String stringID) :
            base(SR.GetString(stringID))
        {
        }
    }


    /// <summary>
    /// This attribute class will be applied to all SRDescriptionAttribute
    ///     contained in the base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Guards against a second lookup. Once DescriptionValue holds the localized text, feeding
        /// it back into GetString would treat that text as a resource ID.
        /// </summary>
        private bool Localized = false;

        public SRDescriptionAttribute(String stringID) :
            base(stringID)
        {
            Localized = false;
        }

        public override string Description
        {
            get
            {
                if (!this.Localized)
                {
                    this.Localized = true;
                    // A missing resource sets DescriptionValue to null.
                    DescriptionValue = SR.GetString(DescriptionValue);
                }
                return base.Description;
            }
        }
    }


    /// <summary>
    /// This attribute class will be applied to all SRDescriptionAttribute
    ///     contained in the base class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Guards against a second lookup, for the same reason as in SRDescriptionAttribute.
        /// </summary>
        private bool Localized = false;

        public SRDisplayNameAttribute(String stringID) :
            base(stringID)
        {
            Localized = false;
        }
        /// <summary>
        /// Gets the display name for a property, event, or public void method that takes
        ///  no arguments stored in this attribute.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (!this.Localized)
                {
                    this.Localized = true;
                    // The resource ID is replaced in place, so after the first read the value is
                    // cached for the life of the attribute.
                    DisplayNameValue = SR.GetString(DisplayNameValue);
                }
                return base.DisplayName;
            }
        }
    }

    /// <summary>
    /// This class will append the property name to the end of a property description.
    ///     This is useful for automation equipment when use Microsoft UI automation
    ///     Spy to read the description of a property.  The Microsoft automation equipment
    ///     should be able to read the color of the property pertaining to Locked vs. Unlocked
    ///     attributes
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal class SRPropertyDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Guards against appending the property suffix more than once.
        /// </summary>
        private bool Localized = false;
        private string PropertyName;

        public SRPropertyDescriptionAttribute(string stringID, string propertyName) :
            base(stringID)
        {
            Localized = false;
            PropertyName = propertyName;
        }

        public override string Description
        {
            get
            {
                if (!this.Localized)
                {
                    this.Localized = true;
                    // Example: ID "ActivityTitleDesc" with propertyName "string Title" gives
                    // "<localized text> (Property: string Title)".
                    DescriptionValue = SR.GetString(DescriptionValue) + " (Property: " + PropertyName + ")";
                }
                return base.Description;
            }
        }
    }
}
