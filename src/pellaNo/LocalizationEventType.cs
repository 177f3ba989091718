/*
 * Localization event code starting at 700, a range separate from the other numbered event enums.
 */
namespace pellaNo
{
	public enum LocalizationEventType
	{
		LanguageChanged = 700
	}
}
