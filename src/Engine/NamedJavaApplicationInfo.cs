namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about java application running inside the engine.
    /// </summary> 
    /// @since 2.2.9
    public class NamedJavaApplicationInfo : NameInfo
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only, so the count is fixed when this info
        /// is built.
        /// </summary>
        private uint mNumListeners;

        /// <summary>
        /// Constructs a named named java application information instance.
        /// </summary>
        /// <param name="package">The package name of java application.</param>
        /// <param name="name">Name attribute of java application as shown in engine status report (which is same as super.name).</param>
        /// <param name="qualifiedName">Qualified name attribute of java application as shown in engine status report.</param>
        /// <param name="numListeners">Number of listeners created by given java application.</param>
        internal NamedJavaApplicationInfo(string name, string package, string qualifiedName, uint numListeners)
            : base(name, package, qualifiedName)
        {
            // The base receives name, package, qualifiedName in that order. This follows the
            // constructor's own parameter order, not the order of the param tags.
            mNumListeners = numListeners;
        }

        /// <returns>Number of listeners created by given java application.</returns>
        public uint NumListeners
        {
            get
            {
                return mNumListeners;
            }
        }
    }

} // end of namespace
