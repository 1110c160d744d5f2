namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about java application running inside the engine.
    /// </summary> 
    /// @since 2.2.9
    public class NamedJavaApplicationInfo : NameInfo
    {
        private uint mNumListeners;

        /// <summary>
        /// Constructs a named named java application information instance.
        /// </summary>
        /// <param name="Package">The package name of java application.</param>
        /// <param name="Name">Name attribute of java application as shown in engine status report (which is same as super.name).</param>
        /// <param name="QualifiedName">Qualified name attribute of java application as shown in engine status report.</param>
        /// <param name="NumListeners">Number of listeners created by given java application.</param>
        internal NamedJavaApplicationInfo(string Name, string Package, string QualifiedName, uint NumListeners)
            : base(Name, Package, QualifiedName)
        {
            mNumListeners = NumListeners;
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
