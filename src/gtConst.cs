/*
 * Holds compile-time constants shared by other code: time spans in seconds, byte sizes, a save
 * version, and string keys for stored player values and flags, with HardcodedValues grouping the
 * xp and energy keys into one list.
 */
using System.Collections.Generic;

/// <summary>
/// A class that holds constants used in other classes.
/// </summary>
public static class gtConst
{

	// Time-based constants -------------------------------------
	public const int	SecondsInMinute					= 60;
	/// <summary>
	/// 30 × 60 seconds.
	/// </summary>
	public const int	SecondsInHalfHour				= 1800;
	public const int	SecondsInHour					= 3600;
	/// <summary>
	/// 24 × 3600 seconds.
	/// </summary>
	public const int	SecondsInDay					= 86400;
	public const int	SecondsInWeek					= 604800;
	/// <summary>
	/// 365 × 86400, so leap days are not counted.
	/// </summary>
	public const int	SecondsInYear					= 31536000;
	public const int	MillisecondsInSecond			= 1000;

	// Filesize constants ---------------------------------------
	public const int	BytesPerKilobyte				= 1024;
	/// <summary>
	/// 1024 × 1024 bytes.
	/// </summary>
	public const int	BytesPerMegabyte				= 1048576;

	// Misc constants -------------------------------------------
	public const int	FarFuture						= 1913921288;
	/// <summary>
	/// Adding this to a second count measured from the reference date gives the count since 1970;
	/// subtracting converts back.
	/// </summary>
	public const int            SecondsBetween1970AndReferenceDate      = 978307200;
    public const int	GolbalSaveVersion				= 1;

	public const string	PlayerXpValueKey				= "xp";
	public const string	PlayerEnergyValueKey			= "energy";
	public const string	PlayerSoftCurrencyValueKey		= "cash";
	public const string	PlayerHardCurrencyValueKey		= "gems";
	public const string	PlayerDropletsValueKey			= "droplets";
	public const string PlayerKredValueKey				= "kred";
	public const string PlayerPromoValueKey				= "promoEvent";
	public const string PlayerPromoDateValueKey			= "promoDateEvent";
	public const string ZenmetorIDValueKey	                  = "zenmetorId";
	public const string	FacebookLoggedInKey				= "FacebookLoggedIn";

    public const string GemsToRestore		            = "GemsToRestore";
    public const string CashToRestore		            = "CashToRestore";

	public const string CurrentRatingVersionKey   = "currentRatingVersion";
	public const string RatingPromptNextTimeKey   = "ratingPromptNextTime";

	public const string InstallVersionKey			= "install_version";

	public const string Min = "min";
	public const string Max = "max";

	/// <summary>
	/// Readonly fixes only the reference; callers can still add or remove entries in the list
	/// itself.
	/// </summary>
	public static readonly List<string> HardcodedValues = new List<string> { PlayerXpValueKey, PlayerEnergyValueKey };
}
