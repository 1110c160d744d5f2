namespace Almevex.Util
{
internal sealed class Versions {
	public const string CopyrightString = "Copyright (c) " +
		"2013-2023 Northwind Labs, Sampletown, and/or its subsidiaries and/or "
		+ "its affiliates and/or their licensors. Use, reproduction, transfer, publication or disclosure is prohibited except "
		+ "as specifically provided for in your License Agreement with Northwind Labs.";
	
	public const string CompanyName = "Northwind Labs";
	public const string PlatformName = "Almevex";
    /// <summary>
    /// Keep the literal between the START and END marker comments, so text located by those markers
    /// is exactly the version value.
    /// </summary>
    public const string ProductVersion = /*PRODUCT_VERSION_START*/"10.15.4.1"/*PRODUCT_VERSION_END*/;
	public const string LibraryVersion = "10.15";
	/// <summary>
	/// Only major and minor are set, with the last two parts zero, while ProductVersion carries all
	/// four parts.
	/// </summary>
	public const string AssemblyVersion = "10.15.0.0";
    public const string BuildNumber = /*BUILD_INFO_START*/ "rel/10.15.4.x@0d0aa22f7b1" /*BUILD_INFO_END*/;

	/// <summary>
	/// Marker string used by the build tooling to overwrite identification in containerized services; it MUST be public.
	/// </summary>
	public const string sagMark = "NWLVERNorthwindLabsXNWLVERnwlverNorthwindLabs";

	/// <summary>
	/// All members are constants, and the private constructor keeps the class from being
	/// instantiated.
	/// </summary>
	private Versions()
	{
	}
}
}
