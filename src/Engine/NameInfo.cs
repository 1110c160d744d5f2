using System;

namespace Almevex.Engine
{
	/// <summary>
	/// <p>If the item is inside a package, then <tt>FullyQualifiedName</tt>
	/// will be in the form <tt>"the.package.it.is.in."+name</tt>.  Otherwise
	/// the fully qualified name will exactly match the name, and
	/// <tt>Package</tt> will be the empty string.</p>
	/// </summary>
public partial class NameInfo {
	private String mName;
	private String mPackage;
	private String mFullyQualifiedName;

	/// <summary>
	/// The three parts are stored as given. Nothing here checks that fullyQualifiedName is built
	/// from package and name, so callers must pass consistent values.
	/// </summary>
	internal NameInfo(string name, string package, string fullyQualifiedName) {
		mName = name;
		mPackage = package;
		mFullyQualifiedName = fullyQualifiedName;
	}

	public string Name { get { return mName; } }
	public string Package { get { return mPackage; } }
	public string FullyQualifiedName { get { return mFullyQualifiedName; } }
        /// <summary>
        /// String formatting of a NameInfo therefore yields the full name, for example
        /// "com.Almevex.test.MyType" rather than "MyType".
        /// </summary>
        public override string ToString() { return mFullyQualifiedName; }
}
}
