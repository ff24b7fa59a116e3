/*
 * Holds build and distribution settings as public static fields that any code can read or reassign
 * at runtime, along with the enums that type them. Release type, store, texture compression and
 * the product strings start with set values; platform type and architecture have no initializer,
 * so they start at their enum's zero member, Android, until something assigns them.
 */
using UnityEngine;

public static class AppParameters
{
	public enum ReleaseType
	{
		Dev,	
		Beta, 	
		Release	
	}
	
	public enum DistributionPlatform
	{
		Default 		= 0,
		GooglePlay 		= 1,
		AmazonStore     = 2,
		SamsungAppStore = 3,
		MyWebsite       = 4,
		Kongregate      = 5,
	}
	
	public enum PlatformType
	{
		Android			= 0,
		iOS				= 1,
		WebPlayer		= 2,
		Windows			= 3,
		Mac				= 4,
		Linux			= 5,
		WindowsPhone8	= 6,
		WindowsStore8	= 7,
		BlackBerry      = 8
	}
	/// <summary>
	/// Finer build targets than PlatformType. The numbers only agree for the first three members,
	/// so the two enums cannot be converted into each other by value.
	/// </summary>
	public enum PlatformArchitecture
	{
		Android					= 0,
		iPhone					= 1,
		WebPlayer				= 2,
		WebPlayerStreamed		= 3,
		StandaloneWindows		= 4,
		StandaloneWindows64		= 5,
		StandaloneOSXIntel		= 6,
		StandaloneOSXIntel64	= 7,
		StandaloneOSXUniversal	= 8,
		StandaloneLinuxUniversal= 9,
		StandaloneLinux			= 10,
		StandaloneLinux64		= 11,
		WP8Player				= 12,
		MetroPlayer				= 13,
		BB10					= 14
	}

	public enum TextureCompression
	{
		PVRTC		= 0,
		DXT			= 1,
		ATC			= 2,
		ETC			= 3,
		Generic		= 4,
		Default		= 5
	}
	public static ReleaseType 			CurrentReleaseType 			= ReleaseType.Release;
	public static DistributionPlatform 	CurrentDistributionPlatform = DistributionPlatform.GooglePlay;
	public static PlatformType 			CurrentPlatformType; 
	public static PlatformArchitecture 	CurrentPlatformArchitecture; 
	public static TextureCompression 	CurrentTextureCompression	= TextureCompression.ETC;
	public static string 				CurrentAppProductName		= "Pirate Cat Saga";
	public static string				CurrentAppBundleIdentifier	= "com.brivodor.pirate.cat";
	public static string				CurrentAppBundleVersion		= "0.9";
}
