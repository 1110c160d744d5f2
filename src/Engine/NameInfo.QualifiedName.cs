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
	public partial class NameInfo
	{
		/// <summary>
		/// Returns the channel or component name. For an event type "com.Almevex.test.MyType" this would be the full string "com.Almevex.test.MyType".
		/// </summary>
		public string QualifiedName
		{
			get
			{
				// Returns the same field as FullyQualifiedName, so the two properties always agree
				// and changing one changes both.
				return mFullyQualifiedName;
			}
		}
	}
}
