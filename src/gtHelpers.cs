/*
 * Collects stateless static utilities and a tag-filtered logger for a Unity project. The utilities
 * cover djb2 string hashing, four-character codes, duration and clock text, bit flags, and
 * hex-text and packed-integer colour conversion. They also abbreviate numbers and answer device
 * and build queries. The only shared state they touch is Unity's global random generator, which
 * Random_Seed reseeds. The static gtLogger calls read their switches, filter mode and tag tables
 * from one serialized instance registered through SetAsSingleton, and check those settings before
 * building a tagged string for a per-level helper. Until an instance is registered, or after
 * Destroy, every logging call skips filtering.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using pellaNo;

#region Generic Helpers
/**
 * class gtHelpers
 * 
 * Description: Get rid of as many extern functions as possible into here.
 * 
 * */
public static class gtHelpers {
    const int djb2InitializationValue = 5381;

    /// <summary>
    /// Equals what Hash returns for null or empty input, so a stored hash can be compared against
    /// it to see whether it was ever set.
    /// </summary>
    public const int UninitializedHash = djb2InitializationValue;
    public const uint FarFuture = 1913921288u;
	/**
	 * By hashing our string we're saving a pretty mean chunk of data, not dependent on the strlen of resources
	 * - Some IDs and resources will end up massive in comparison, this will just make them all the same size
	 * Note: Hashing is known to collide without due care, 
	 * but it doesn't matter here since we're going to be using it to index known items, for fast indexing/retreival
	 * Disclaimer: This method of string hashing is well documented
	 * 
	 * */
	public static int Hash( string str )
	{
        // Computes djb2 as hash = hash * 33 + char, starting at 5381. For example, "a" gives 5381
        // * 33 + 97 = 177670. Null or empty input returns the seed unchanged, and the loop stops
        // at the first '\0', so "ab\0c" hashes the same as "ab".
        int hash = djb2InitializationValue;
		if( string.IsNullOrEmpty( str ) ) return hash;

		// Hash it!
		for( int i = 0; i < str.Length; ++i )
		{
			// Exit, if we've reached the end.
			if( str[i] == '\0' ) { break; }

			// Shifting left by 5 and adding hash multiplies by 33. In C#'s default unchecked
			// context the int silently wraps on long strings instead of throwing.
			hash = ( ( hash << 5 ) + hash ) + str[i];
		}

		return hash;
	}

	public static string UnHash( int hashValue )
	{
		return "Don't use UnHash outside the editor";
	}

	/// <summary>
	/// Packs the first character into the lowest byte, so FourCC('A','B','C','D') is 0x44434241.
	/// Only characters up to 0xFF fit their byte; wider ones spill into the next byte's bits.
	/// </summary>
	public static int FourCC( char a, char b, char c, char d )
	{
		return a | (b << 8) | (c << 16) | (d << 24);
	}

	public static int FourCC( string str )
	{
		// Uses only the first four characters and ignores the rest. A shorter string logs
		// BadOperation under the "pellaNo" tag and returns 0, and a null string throws on the
		// Length read.
		if( str.Length >= 4 )
		{
			return str[0] | (str[1] << 8) | (str[2] << 16) | (str[3] << 24);
		}

		gtLogger.LogError( "pellaNo", gtErrorCode.BadOperation );
		return 0;
	}

	/// <summary>
	/// Undoes FourCC by taking bytes from lowest to highest, so 0x44434241 becomes "ABCD"; each
	/// character gets only the low 8 bits back.
	/// </summary>
	public static string StringFromFourCC( int value )
	{
		char[] fourCCstring = { (char)((value >> 0) & 0xFF), (char)((value >> 8) & 0xFF), (char)((value >> 16) & 0xFF), (char)((value >> 24) & 0xFF) };
		return new string( fourCCstring );
	}

	/// <summary>
	/// Splits the total into years of exactly 365 days, then days, hours, minutes and seconds, each
	/// step keeping only the remainder for the next. The plural suffix is added only for values
	/// above one, and every unit is followed by a space, so the result has a trailing space. In the
	/// short form the suffix argument is ignored by the format string.
	/// </summary>
	public static string SecondsAsDurationString( uint numSeconds, bool fullNames = false )
	{
		uint years = numSeconds / (60 * 60 * 24 * 365);
		numSeconds %= (60 * 60 * 24 * 365);
		uint days = numSeconds / (60 * 60 * 24);
		numSeconds %= (60 * 60 * 24);
		uint hours = (numSeconds) / (60 * 60);
		numSeconds %= (60 * 60);
		uint mins = numSeconds / 60;
		numSeconds %= 60;

		string retStr = string.Empty;
		int iter = 0;
		if( years > 0 )
		{
			retStr += string.Format( fullNames ? "{0} year{1} " : "{0}y ", years, years > 1 ? "s" : string.Empty );
			++iter;
		}

		if( days > 0 )
		{
			retStr += string.Format( fullNames ? "{0} day{1} " : "{0}d ", days, days > 1 ? "s" : string.Empty );
			++iter;
		}

		// Years and days are always printed when nonzero, but hours, minutes and seconds are
		// printed only while fewer than two units have been printed. For 90061 seconds (1 day, 1
		// hour, 1 minute, 1 second) the result is "1d 1h ".
		if( hours > 0 && iter < 2 )
		{
			retStr += string.Format( fullNames ? "{0} hour{1} " : "{0}h ", hours, hours > 1 ? "s" : string.Empty );
			++iter;
		}

		if( mins > 0 && iter < 2 )
		{
			retStr += string.Format( fullNames ? "{0} minute{1} " : "{0}m ", mins, mins > 1 ? "s" : string.Empty );
			++iter;
		}

		// Seconds are printed whenever fewer than two units were printed, even when they are zero,
		// so 0 gives "0s ".
		if( iter < 2 )
		{
			retStr += string.Format( fullNames ? "{0} second{1} " : "{0}s ", numSeconds, numSeconds > 1 ? "s" : string.Empty );
			++iter;
		}

		return retStr;
	}

	/// <summary>
	/// Hours are not wrapped at 24 and are shown only when nonzero. 3725 gives "1:02:05", while 125
	/// gives "2:05".
	/// </summary>
	public static string SecondsAsClockString( uint numSeconds )
	{
		uint hours = (numSeconds) / (60 * 60);
		numSeconds %= (60 * 60);
		uint mins = numSeconds / 60;
		numSeconds %= 60;

		if( hours > 0 )
		{
			return string.Format( "{0}:{1:00}:{2:00}", hours, mins, numSeconds );
		}
		return string.Format( "{0}:{1:00}", mins, numSeconds );
	}

	/// <summary>
	/// Treats the value as seconds since the Unix epoch, 1970-01-01 00:00 UTC, and returns a UTC
	/// DateTime.
	/// </summary>
	public static System.DateTime SecondsAsDateTime( uint numSeconds )
	{
		System.DateTime baseTime = new System.DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
		return baseTime.AddSeconds( numSeconds );
	}

	/// <summary>
	/// Returns true if any bit of the mask is set in flagHolder, not only when all of them are, so
	/// a multi-bit mask only partly present still reads as true.
	/// </summary>
	public static bool GetBitState( int flagHolder, int bitState )
	{
		return ( (flagHolder & bitState) == 0 ) ? false : true;
	}

	/// <summary>
	/// Sets or clears every bit of the mask at once and leaves the other bits untouched.
	/// </summary>
	public static void SetBitState( ref int flagHolder, int bitState, bool state )
	{
		if( state == true )
		{
			flagHolder = flagHolder | bitState;
		}
		else
		{
			flagHolder = flagHolder & ~( bitState );
		}
	}

	/// <summary>
	/// Parses up to eight hex digits after an optional "0x" prefix and ignores anything beyond
	/// eight. Each pair of characters becomes one byte, and the first pair lands in the lowest
	/// byte: "12345678" gives 0x78563412.
	/// </summary>
	public static uint HexColourToInt( string inStr, uint defaultVals = 0u )
	{
		uint retVal = 0u;

		string str = inStr;
		// Reads the first two characters without a length check, so the input needs at least two
		// characters.
		if( str[0] == '0' && str[1] == 'x' )
		{
			str = str.Remove( 0, 2 );
		}

		// Digit i is first stored in nibble i (the first character in bits 0-3). The nibble swaps
		// after the loop then put each character pair in high/low order within its byte.
		for( int i = 0; i < 8; ++i )
		{
			// When the text runs out, the remaining nibbles are copied from the same nibble
			// positions of defaultVals. The 0xFF000000 default passed by Colour_FromHexString
			// therefore fills the last two missing digits with F.
			if( i >= str.Length )
			{
				for( ; i < 8; ++i )
				{
					retVal |= (uint)( defaultVals & 0xF << ( i * 4 ) );
				}
				break;
			}

			if( str[i] >= '0' && str[i] <= '9' )
			{
				retVal |= (uint)( ( (int)str[i] - (int)'0' & 0xF ) << ( i * 4 ) );
			}
			else if( str[i] >= 'A' && str[i] <= 'F' )
			{
				retVal |= (uint)( ( 10 + (int)str[i] - (int)'A' & 0xF ) << ( i * 4 ) );
			}
			else if( str[i] >= 'A' && str[i] <= 'f' )
			{
				// Lowercase hex digits are handled by this branch, with 'a' mapping to 10.
				retVal |= (uint)( ( 10 + (int)str[i] - (int)'a' ) << ( i * 4 ) );
			}
			else
			{
				// Any character not matched above contributes the matching nibble of defaultVals
				// instead.
				retVal |= (uint)( (long)defaultVals & 0xF << ( i * 4 ) );
			}
		}

		// Forcing right order
		uint bitbuffer = retVal & 0xF0000000;
		uint bitbuffer2 = retVal & 0x0F000000;
		// The four steps swap the two nibbles inside each byte. For "12345678", the loop builds
		// 0x87654321, and the swaps turn it into 0x78563412.
		retVal = ( bitbuffer >> 4 ) | ( bitbuffer2 << 4 ) | ( 0x00FFFFFF & retVal );

		bitbuffer = retVal & 0x00F00000;
		bitbuffer2 = retVal & 0x000F0000;
		retVal = ( bitbuffer >> 4 ) | ( bitbuffer2 << 4 ) | ( 0xFF00FFFF & retVal );

		bitbuffer = retVal & 0x0000F000;
		bitbuffer2 = retVal & 0x00000F00;
		retVal = ( bitbuffer >> 4 ) | ( bitbuffer2 << 4 ) | ( 0xFFFF00FF & retVal );

		bitbuffer = retVal & 0x000000F0;
		bitbuffer2 = retVal & 0x0000000F;
		retVal = ( bitbuffer >> 4 ) | ( bitbuffer2 << 4 ) | ( 0xFFFFFF00 & retVal );

		return retVal;
	}

	/// <summary>
	/// Reads the text as RRGGBB or RRGGBBAA, and alpha becomes 1 when only six digits are given.
	/// For "112233", HexColourToInt returns 0xFF332211, giving red 0x11, green 0x22 and blue 0x33
	/// (each divided by 255) and alpha 1. Null or empty input returns white.
	/// </summary>
	public static Color Colour_FromHexString( string clr )
	{
		if( String.IsNullOrEmpty( clr ) ) { return Color.white; }

		uint intValue = gtHelpers.HexColourToInt( clr, 0xFF000000 );
		// Bit shift the first 8 bits to get the alpha channel
		// The pixel colour is in AABBGGRR format so swap those positions around
		float fRed = ( (float)( ( intValue & 0xFF000000 ) >> 24 ) ) / 255.0f;
		float fGreen = ( (float)( ( intValue & 0x00FF0000 ) >> 16 ) ) / 255.0f;
		float fBlue = ( (float)( ( intValue & 0x0000FF00 ) >> 8 ) ) / 255.0f;
		float fAlpha = ( (float)( intValue & 0x000000FF ) ) / 255.0f;

		// The variables hold the bytes from highest to lowest, so this argument order puts the
		// lowest byte (the first text pair) into red and the highest byte into alpha.
		Color pixelColour = new Color( fAlpha, fBlue, fGreen, fRed );
		return pixelColour;
	}

	/**
	 * This function sets my colour in the RGBA order that the C++ library expects
	 * */
	public static Color blColourToUnityColour( uint colour )
	{
        // Reads the packed value with red in the lowest byte, then green and blue, and alpha in
        // the highest byte; this is the layout UnityColourToBlColour writes.
        float r = ( (float)( colour & 0xFF ) ) / 255.0f;
        float g = ( (float)( ( colour >> 8 ) & 0xFF ) ) / 255.0f;
        float b = ( (float)( ( colour >> 16 ) & 0xFF ) ) / 255.0f;
        float a = ( (float)( ( colour >> 24 ) & 0xFF ) ) / 255.0f;
        Color unityRGBA = new Color( r, g, b, a );
		return unityRGBA;
	}

	/**
	 * This function sets the Unity colour in the R,G,B,A order that Unity uses, for the C++ library to understand
	 * */
	public static uint UnityColourToBlColour( Color colour )
	{
        // Each channel is scaled to 0-255 and truncated, not rounded, so 0.5 becomes 127 and a
        // round trip can lose up to 1/255. Opaque red (1,0,0,1) packs to 0xFF0000FF, and
        // out-of-range channels keep only their low byte after the mask.
        int r = ( (int)( colour.r * 255.0f ) ) & 0xFF;
        int g = ( (int)( colour.g * 255.0f ) ) & 0xFF;
        int b = ( (int)( colour.b * 255.0f ) ) & 0xFF;
        int a = ( (int)( colour.a * 255.0f ) ) & 0xFF;
        uint blColour = (uint)( r + ( g << 8 ) + ( b << 16 ) + ( a << 24 ) );
		return blColour;
	}

	/// <summary>
	/// Returns a fresh random GUID in its default hyphenated 36-character form.
	/// </summary>
	public static string GUID()
	{
		Guid newGUID = Guid.NewGuid();
		return newGUID.ToString();
	}

	// normalised for percentages!
	public static bool PercentageCheck( float odds )
	{
		// The odds are a fraction from 0 to 1, not a percentage from 0 to 100. Values of 1 or more
		// always succeed and values of 0 or less always fail, without drawing a random number.
		if( odds >= 1.0f ) { return true; }
		if( odds <= 0.0f ) { return false; }

		// Unity's float Range can return its upper bound, and the comparison is <=, so odds of
		// 0.25 succeed for draws from 0 up to and including 0.25.
		return ( UnityEngine.Random.Range( 0, 1.0f ) <= odds ); 
	}

    public static void Random_Seed()
    {
        // The seed is the number of milliseconds since startup, so two calls within the same
        // millisecond produce the same sequence.
        UnityEngine.Random.seed = (int)(UnityEngine.Time.realtimeSinceStartup * 1000);
    }

    public static string PathCombine(string path1, string path2)
    {
        // Joins the two parts with a single '/' without trimming, so "a/" and "b" give "a//b".
        return string.Format("{0}/{1}", path1, path2);
    }

    /// <summary>
    /// Rect is a struct, so dest is a copy; callers must use the returned value.
    /// </summary>
    public static Rect RectCopy(Rect dest, Rect src)
    {
        dest.x = src.x;
        dest.y = src.y;
        dest.xMin = src.xMin;
        dest.yMin = src.yMin;
        // Width and height are assigned last, so the size changes made by the xMin and yMin
        // setters are overwritten and the result matches src.
        dest.width = src.width;
        dest.height = src.height;
        return dest;
    }


    /// <summary>
    /// Draws the four edges at z = 1 with Gizmos, which only renders inside Unity's gizmo drawing
    /// callbacks.
    /// </summary>
    public static void DrawDebugRectangle( Rect rect )
    {
        Gizmos.DrawLine( new Vector3( rect.xMin, rect.yMin, 1 ), new Vector3( rect.xMax, rect.yMin, 1 ) );
        Gizmos.DrawLine( new Vector3( rect.xMax, rect.yMin, 1 ), new Vector3( rect.xMax, rect.yMax, 1 ) );
        Gizmos.DrawLine( new Vector3( rect.xMax, rect.yMax, 1 ), new Vector3( rect.xMin, rect.yMax, 1 ) );
        Gizmos.DrawLine( new Vector3( rect.xMin, rect.yMax, 1 ), new Vector3( rect.xMin, rect.yMin, 1 ) );
    }

    /// <summary>
    /// Walks up the transform parents and prepends each name, so a child "Btn" under "Panel" under
    /// "Canvas" gives "Canvas/Panel/Btn".
    /// </summary>
    public static string GetHierarchyDirectory( GameObject obj )
    {
        // backtrack up the layer to build the proper folder structure
        string accStr = obj.name;
        GameObject currObj = obj;
        while( currObj.transform.parent != null )
        {
            currObj = currObj.transform.parent.gameObject;
            accStr = currObj.name + "/" + accStr;
        }

        return accStr;
    }

    public static string GetPlatform()
    {
        return "Android";
    }

    public static string GetDeviceIdentifier()
    {
        string deviceId = AJavaTools.DeviceInfo.GetAndroidID();
        return deviceId;
    }

    public static string GetBuildType()
    {
        // Maps the build type to a code string: both debug types give "0", both release types give
        // "1", distribution gives "3", and any other value falls back to "0".
        switch(gtApplication.GetApplicationBuildType())
        { 
            case gtApplication.BuildType.Debug:
            case gtApplication.BuildType.QADebug:
                return "0";
            case gtApplication.BuildType.Release:
            case gtApplication.BuildType.QARelease:
                return "1";
            case gtApplication.BuildType.Distribution:
                return "3";
            default:
                return "0";
        }
    }

    public static string GetDeviceCarrier()
    {
        return string.Empty;
    }

    /// <summary>
    /// Abbreviates with one decimal that is truncated, not rounded. 12345 becomes 12.345,
    /// Truncate(123.45) / 10 gives 12.3, and the result is "12.3K".
    /// </summary>
    public static string FormatNumber(long number)
    {
        string retVal;
        // Integer division of a negative number is never above zero, so every negative value falls
        // through to the plain ToString branch.
        if (number / 1000000000 > 0)
        {
            double num = (double)number / (double)1000000000;
            retVal = string.Format("{0:0.0}B", System.Math.Truncate(num * 10) / 10);
        }
        else if (number / 1000000 > 0)
        {
            double num = (double)number / (double)1000000;
            retVal = string.Format("{0:0.0}M", System.Math.Truncate(num * 10) / 10);
        }
        else if (number / 10000 > 0)
        {
            // The K branch starts at 10,000 but divides by 1,000, so 9,999 is printed in full
            // while 10,000 becomes "10.0K".
            double num = (double)number / (double)1000;
            retVal = string.Format("{0:0.0}K", System.Math.Truncate(num * 10) / 10);
        }
        else // Below 10,000, so don't decimalise
        {
            retVal = number.ToString();
        }
        return retVal;
    }

    /// <summary>
    /// Works like FormatNumber but starts K at 1,000 and drops a ".0" ending. 1500 gives 15 tenths
    /// and "1.5K", while 2000 gives 20 tenths and "2K".
    /// </summary>
    public static string FormatNumberSharp(long number)
    {
        string retVal = string.Empty;
        if (number / 1000000000 > 0)
        {
            double num = (double)number / (double)1000000000;
            num = System.Math.Truncate(num * 10);
            string fString = num.ToString();

            // num holds the truncated value in tenths, so a final '0' digit means the decimal part
            // is zero.
            if (fString[fString.Length - 1] == '0')
                retVal = string.Format("{0}B", num / 10);
            else
                retVal = string.Format("{0:0.0}B", num / 10);
        }
        else if (number / 1000000 > 0)
        {
            double num = (double)number / (double)1000000;
            num = System.Math.Truncate(num * 10);
            string fString = num.ToString();

            if (fString[fString.Length - 1] == '0')
                retVal = string.Format("{0}M", num / 10);
            else
                retVal = string.Format("{0:0.0}M", num / 10);
        }
        else if (number / 1000 > 0)
        {
            double num = (double)number / (double)1000;
            num = System.Math.Truncate(num * 10);
            string fString = num.ToString();

            if (fString[fString.Length - 1] == '0')
                retVal = string.Format("{0}K", num / 10);
            else
                retVal = string.Format("{0:0.0}K", num / 10);
        }
        else
        {
            retVal = number.ToString();
        }
        return retVal;
    }

    /// <summary>
    /// Inserts group separators, so 1234567 gives "1,234,567" where the current culture groups with
    /// commas. The trailing 0 in the pattern makes zero print as "0".
    /// </summary>
    public static string CommatizeNumber(long number)
    {
        return string.Format("{0:#,###0}", number);
    }

    /// <summary>
    /// Does not clamp lerpVal. With from 10, to 20 and lerpVal 1.5, it returns 30 - 5 = 25,
    /// extrapolating past the target.
    /// </summary>
    public static float UnboundedLerp(float from, float to, float lerpVal)
    {
        return (lerpVal * to) + ((1 - lerpVal) * from);        
    }
}
#endregion

#region Logging Helpers
	/// <summary>
	/// Every static call reads its settings from the single registered instance. Each call passes
	/// only when no instance exists, or when its output switch is on and the tag is not filtered.
	/// </summary>
	[System.Serializable]
	public class gtLogger
	{
	#region ZenmetorDebug
		const string tagColor = "#608CD6FF";
		const string logTextColor = "#CCCCCCFF";
		const string warningTextColor = "#E8B304FF";
		const string errorTextColor = "#FF3030FF";
		const string successTextColor = "#30FF30FF";

		public enum FilterState
		{
			Verbose = 0,
			Standard,
			Custom
		}

		private delegate void NativeLoggingDelegate(string str);
		/// <summary>
		/// Binds a native UnityUtilities function that takes four function pointers, for log,
		/// warning, error and success output.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("UnityUtilities")]
		private static extern void SetDebugLogging(System.IntPtr _DebugLog, System.IntPtr _DebugLogWarning, System.IntPtr _DebugLogError, System.IntPtr _DebugLogSuccess);

        /// <summary>
        /// Holds tag+message keys already printed by the *Once calls; the list only grows.
        /// </summary>
        List<string> onceLogs = new List<string>();

		public bool OutputLogs = true;
		public bool OutputWarnings = true;
		public bool OutputErrors = true;

		/// <summary>
		/// Verbose lets everything through, and untagged overloads print only in Verbose. Standard
		/// and Custom filter tagged calls through FilterTag.
		/// </summary>
		public FilterState ModeOfFilter;

		[System.Serializable]
		public class Tag
		{
			public Tag( string name, bool isStandard = false )
			{
				Name = name;
				StandardTag = isStandard;
			}

			public string Name = "tag";
			/// <summary>
			/// Enabled is read only in Custom mode, and StandardTag only in Standard mode.
			/// </summary>
			public bool Enabled = true;
			public bool StandardTag;
            [HideInInspector]
            public bool ShowInInspector;
		};
		/// <summary>
		/// A tag passed to Log must match one of these names, or a CustomTags name, to get through
		/// Standard or Custom filtering.
		/// </summary>
		public Tag[] FrameworkTags = 
		{ 
			new Tag( "pellaNo", true ),
			new Tag( "analytics" ),
			new Tag( "softupdate" ),
			new Tag( "collections" ), 
			new Tag( "debug", true ),
			new Tag( "game", true ),
			new Tag( "managers", true ), 
			new Tag( "objects" ), 
			new Tag( "rendering", true ), 
			new Tag( "serialization" ),
			new Tag( "social" ), 
			new Tag( "utilities" ), 
			new Tag( "web" ) 
		};

		/// <summary>
		/// CustomTags is consulted only in Custom mode, after FrameworkTags.
		/// </summary>
		public List<Tag> CustomTags;


		/// <summary>
		/// Stays null until SetAsSingleton runs, and Destroy resets it to null.
		/// </summary>
		private static gtLogger instance = null;
		public static void Log( string message )
		{
			// Untagged messages have no tag to filter, so when an instance exists they are printed
			// only in Verbose mode.
			if (!Exists() || (instance.OutputLogs && instance.ModeOfFilter == FilterState.Verbose))
			{
				LogHelper(GetLogStr(message));
			}
		}
		public static void Log( string tag, string message )
		{
			// FilterTag returns true to suppress, so the tag must be known and allowed in the
			// current mode.
			if (!Exists() || (instance.OutputLogs && !FilterTag(tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(message)));
			}
		}
		public static void Log( string tag, string format, params object[] args )
		{
			if (!Exists() || (instance.OutputLogs && !FilterTag(tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(string.Format(format, args))));
			}
		}

		public static void LogWarning(string message)
		{
			if (!Exists() || (instance.OutputWarnings && instance.ModeOfFilter == FilterState.Verbose))
			{
				LogWarningHelper(GetWarningStr(message));
			}
		}
		public static void LogWarning(string tag, string message)
		{
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag)))
			{
				LogWarningHelper(string.Format("{0} {1}", GetTagStr(tag), GetWarningStr(message)));
			}
		}
		public static void LogWarning(string tag, string format, params object[] args)
		{
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag)))
			{
				LogWarningHelper(string.Format("{0} {1}", GetTagStr(tag), GetWarningStr(string.Format(format, args))));
			}
		}
        /// <summary>
        /// Returns the same error code so a caller can log and return in one statement.
        /// </summary>
        public static gtErrorCode LogWarning(string tag, gtErrorCode err, string message = "")
        {
            if (!Exists() || (instance.OutputErrors && !FilterTag(tag)))
            {
                // A non-empty message gets ": " prepended, so the text reads as "<code> occurred:
                // details".
                message = message != string.Empty ? ": " + message : message;
                LogWarningHelper(string.Format("{0} {1}", GetTagStr(tag), GetWarningStr(string.Format("{0} occurred{1}", err, message))));
            }
            return err;
        }

		public static void LogError(string message)
		{
			if (!Exists() || (instance.OutputErrors && instance.ModeOfFilter == FilterState.Verbose))
			{
				LogErrorHelper(GetErrorStr(message));
			}
		}
		public static void LogError(string tag, string message)
		{
			if (!Exists() || (instance.OutputErrors && !FilterTag(tag)))
			{
				LogErrorHelper(string.Format("{0} {1}", GetTagStr(tag), GetErrorStr(message)));
			}
		}
		public static void LogError(string tag, string format, params object[] args)
		{
			if (!Exists() || (instance.OutputErrors && !FilterTag(tag)))
			{
				LogErrorHelper(string.Format("{0} {1}", GetTagStr(tag), GetErrorStr(string.Format(format, args) )));
			}
		}
        public static gtErrorCode LogError(string tag, gtErrorCode err, string message = "")
        {
            if (!Exists() || (instance.OutputErrors && !FilterTag(tag)))
            {
                message = message != string.Empty ? ": " + message : message;
                LogErrorHelper(string.Format("{0} {1}", GetTagStr(tag), GetErrorStr(string.Format("{0} occurred{1}", err, message))));
            }
            return err;
        }

		/// <summary>
		/// Uses the same gating as Log but sends the text to its own helper.
		/// </summary>
		public static void LogDCom(string message)
		{
			if (!Exists() || (instance.OutputLogs  && instance.ModeOfFilter == FilterState.Verbose))
			{
				LogDComHelper(GetLogStr(message));
			}
		}
		public static void LogDCom(string tag, string message)
		{
			if (!Exists() || (instance.OutputLogs  && !FilterTag(tag)))
			{
				LogDComHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(message)));
			}
		}
		public static void LogDCom(string tag, string format, params object[] args )
		{
			if (!Exists() || (instance.OutputLogs  && !FilterTag(tag)))
			{
				LogDComHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(string.Format(format, args))));
			}
		}

		public static void LogSuccess(string message)
		{
			if (!Exists() || (instance.OutputLogs && instance.ModeOfFilter == FilterState.Verbose))
			{
				LogHelper(GetSuccessStr(message));
			}
		}
		public static void LogSuccess(string tag, string message)
		{
			if (!Exists() || (instance.OutputLogs && !FilterTag(tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetSuccessStr(message)));
			}
		}
		public static void LogSuccess(string tag, string format, params object[] args )
		{
			if (!Exists() || (instance.OutputLogs  && !FilterTag(tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetSuccessStr(string.Format(format, args))));
			}
		}


		/// <summary>
		/// LoggedOnceAlready is evaluated last, so a message is recorded only once the other checks
		/// pass. A message filtered out now can still print later when the filter allows it.
		/// </summary>
		public static void LogOnce(string message)
		{
			if (!Exists() || (instance.OutputLogs && instance.ModeOfFilter == FilterState.Verbose && !LoggedOnceAlready(message)))
			{
				LogHelper(GetLogStr(message));
			}
		}
		public static void LogOnce(string tag, string message)
		{
			if (!Exists() || (instance.OutputLogs && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(message)));
			}
		}
		public static void LogOnce(string tag, string format, params object[] args )
		{
			// The message is formatted before the gate, so string.Format runs even when the call
			// is filtered out.
			string message = string.Format(format, args);
			if (!Exists() || (instance.OutputLogs && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetLogStr(message)));
			}
		}

		public static void LogWarningOnce(string message)
		{
			if (!Exists() || (instance.OutputWarnings && instance.ModeOfFilter == FilterState.Verbose && ! LoggedOnceAlready(message)))
			{
				LogHelper(GetWarningStr(message));
			}
		}
		public static void LogWarningOnce(string tag, string message)
		{
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetWarningStr(message)));
			}
		}
		public static void LogWarningOnce(string tag, string format, params object[] args )
		{
			string message = string.Format(format, args);
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetWarningStr(message)));
			}
		}

		public static void LogSuccessOnce(string message)
		{
			if (!Exists() || (instance.OutputWarnings && instance.ModeOfFilter == FilterState.Verbose && !LoggedOnceAlready(message)))
			{
				LogHelper(GetSuccessStr(message));
			}
		}
		public static void LogSuccessOnce(string tag, string message)
		{
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetSuccessStr(message)));
			}
		}
		public static void LogSuccessOnce(string tag, string format, params object[] args )
		{
			string message = string.Format(format, args);
			if (!Exists() || (instance.OutputWarnings && !FilterTag(tag) && !LoggedOnceAlready(message, tag)))
			{
				LogHelper(string.Format("{0} {1}", GetTagStr(tag), GetSuccessStr(message)));
			}
		}

		public static void LogException( System.Exception exception )
		{
			LogExceptionHelper( exception );
		}

		/// <summary>
		/// After this call every logging method skips filtering until SetAsSingleton registers a
		/// new instance.
		/// </summary>
		public static void Destroy()
		{
			instance = null;
		}

		public static void ClearLogs()
		{
			// Does nothing when no developer console object is present in the scene.
			if( GameObject.FindObjectOfType<pellaNo.torveLio.gtDeveloperConsoleObject>() )
			{
				GameObject.FindObjectOfType<pellaNo.torveLio.gtDeveloperConsoleObject>().ClearCommands();
			}
		}

		public static void FlushLogs()
		{
			if( GameObject.FindObjectOfType<pellaNo.torveLio.gtDeveloperConsoleObject>() )
			{
				GameObject.FindObjectOfType<pellaNo.torveLio.gtDeveloperConsoleObject>().DumpLogCommand();
			}
		}

		/// <summary>
		/// The first registered instance wins, and later calls are ignored until Destroy clears it.
		/// </summary>
		public void SetAsSingleton()
		{
			if (instance == null)
			{
				instance = this;
			}
		}
		#endregion

		#region Private Methods

		private static bool Exists() { return instance != null; }

		/// <summary>
		/// Records the key on first sight and returns false, then returns true for each repeat.
		/// With no instance, or with OutputLogs off, nothing is recorded and it always returns
		/// false.
		/// </summary>
		private static bool LoggedOnceAlready(string message, string tag = "" )
		{
			if (!Exists() || !instance.OutputLogs)
				return false;
			string tagString = tag + message;
			if (instance.onceLogs.Contains(tagString))
			{
				return true;
			}
			else
			{
				instance.onceLogs.Add(tagString);
			}
			return false;
		}

		private static bool FilterTag(string tag)
		{
			// Returns true when the tag should be suppressed; Verbose mode and a missing instance
			// never suppress.
			if (!Exists() || instance.ModeOfFilter == FilterState.Verbose)
				return false;

			// In Standard mode, only framework tags flagged StandardTag pass, so "game" passes and
			// "web" is suppressed.
			if (instance.ModeOfFilter == FilterState.Standard)
			{
				for (int i = 0; i < instance.FrameworkTags.Length; ++i)
				{
					if (string.Compare(tag, instance.FrameworkTags[i].Name) == 0)
						return !instance.FrameworkTags[i].StandardTag;
				}
			}
			else
			{
				// Framework tags are searched before custom tags, so a custom tag that reuses a
				// framework name never decides the result.
				var combinedList = new List<Tag>();
				combinedList.AddRange(instance.FrameworkTags);
				combinedList.AddRange(instance.CustomTags);
				for (int i = 0; i < combinedList.Count; ++i)
				{
					if (tag == combinedList[i].Name)
						return !combinedList[i].Enabled;
				}
			}
			// A tag found in neither table is suppressed.
			return true;
		}

		private static void LogHelper(object message)
		{
		}
		private static void LogWarningHelper(object message)
		{
		}
		private static void LogErrorHelper(object message)
		{
		}

		private static void LogDComHelper(object message)
		{
		}

		private static void LogExceptionHelper(System.Exception exception)
		{
		}

		/// <summary>
		/// The tag is printed in brackets only in debug builds or when the debug check returns
		/// true. Otherwise it is empty, and the combined "{0} {1}" output starts with a bare space.
		/// </summary>
		private static string GetTagStr(string tag)
		{
            if (gtApplication.IsDebugBuild() || CustomAndroidUtils.IsZenmetorDebug())
			{
				return string.Format("[{0}]", tag);
			}
			return string.Empty;
		}
		/// <summary>
		/// Outside debug builds this and the other Get*Str methods return an empty string, so
		/// tagged calls produce only the separator space.
		/// </summary>
		private static string GetLogStr(string message)
		{
            if (gtApplication.IsDebugBuild() || CustomAndroidUtils.IsZenmetorDebug())
			{
				return string.Format("{0}", message );
			}
			return string.Empty;
		}
		private static string GetWarningStr(string message)
		{
            if (gtApplication.IsDebugBuild() || CustomAndroidUtils.IsZenmetorDebug())
			{
				return string.Format("{0}", message);
			}
			return string.Empty;
		}
		private static string GetErrorStr(string message)
		{
            if(gtApplication.IsDebugBuild() || CustomAndroidUtils.IsZenmetorDebug())
			{
				return string.Format("{0}", message);
			}
			return string.Empty;
		}
		private static string GetSuccessStr(string message)
		{
            if( gtApplication.IsDebugBuild() || CustomAndroidUtils.IsZenmetorDebug() )
			{
				return string.Format("{0}", message);
			}
			return string.Empty;
		}
		#endregion
	}
#endregion
