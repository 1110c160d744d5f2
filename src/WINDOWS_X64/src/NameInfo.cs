namespace Almevex.Engine
{
	/// <summary>
	/// This class provides information about a named injectable components.
	/// </summary>
	/// @since 2.2.9
	/// <seealso cref="NamedMonitorInfo"/>
	/// <seealso cref="NamedJavaApplicationInfo"/>
	/// <seealso cref="NamedEventTypeInfo"/>
	/// <seealso cref="NamedTimerInfo"/>
	/// <seealso cref="NamedAggregateInfo"/>
	/// <seealso cref="NamedContextInfo"/>
	/// <seealso cref="NamedReceiverInfo"/>
	/// <seealso cref="NamedPluginReceiverInfo"/>
	public class NameInfo
	{
		private string mName;
		private string mPackage;
		private string mQualifiedName;
		
		/// <summary>
		/// Constructs a NameInfo instance.
		/// </summary>
		/// <param name="name">Unqualified name of the component.</param>
		/// <param name="package">The package name of the component.</param>
		/// <param name="qualifiedName">The channel or component name.</param>
		internal NameInfo(string name, string package, string qualifiedName)
		{
			mName = name;
			mPackage = package;
			mQualifiedName = qualifiedName;
		}
		
		/// <summary>
		/// Returns the name of the component, e.g. for an event type "com.Almevex.test.MyType", this would be "MyType".
		/// </summary>
		public string Name
		{
			get
			{
				return mName;
			}
		}
		
		/// <summary>
		/// Returns the package name, e.g. for an event type "com.Almevex.test.MyType", this would be returned as "com.Almevex.test".
		/// </summary>
		public string Package
		{
			get
			{
				return mPackage;
			}
		}
		
		/// <summary>
		/// Returns the channel or component name. For an event type "com.Almevex.test.MyType" this would be the full string "com.Almevex.test.MyType".
		/// </summary>
		public string QualifiedName
		{
			get
			{
				return mQualifiedName;
			}
		}
	}
}
