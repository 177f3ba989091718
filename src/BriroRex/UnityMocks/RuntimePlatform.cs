/*
 * Runtime platform identifiers with explicit numeric values from 0 to 14, so a stored number
 * always maps back to the same member.
 */
namespace BriroRex.UnityMocks
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WiiPlayer = 6,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		XBOX360 = 9,
		PS3 = 10,
		Android = 11,
		NaCl = 12,
		FlashPlayer = 13,
		WP8Player = 14
	}
}
