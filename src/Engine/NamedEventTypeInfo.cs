namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named event type.
    /// </summary>
    /// @since 2.2.9
    public class NamedEventTypeInfo : NameInfo
    {
        /// <summary>
        /// Assigned only in the constructor and never changed afterwards, so the count stays as it
        /// was when this object was built.
        /// </summary>
        private uint mNumEventTemplates;

        /// <summary>
        /// Constructs a named event type information instance.
        /// </summary>
        /// <param name="name">Name attribute of event type listed in engine status report.</param>
        /// <param name="package">The package name of the event type.</param>
        /// <param name="qualifiedName">QualifiedName attribute of the event type (engine specific).</param>
        /// <param name="numEventTemplates">Number of event templates for this event type.</param>
        public NamedEventTypeInfo(string name, string package, string qualifiedName, uint numEventTemplates)
            : base(name, package, qualifiedName)
        {
            // Unsigned, so zero is the lowest value; a type with no templates reports zero.
            mNumEventTemplates = numEventTemplates;
        }

        /// <returns>Number of event templates for this event type.</returns>
        public uint NumEventTemplates
        {
            get
            {
                return mNumEventTemplates;
            }
        }
    }

    
} // end of namespace
