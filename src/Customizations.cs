/*
 * A gtComponent with two query methods, for player and NPC customization lists; each one logs an
 * error and returns null.
 */
using System.Collections.Generic;
using pellaNo;
using pellaNo.Objects;


public class Customizations : gtComponent
{
	public Customizations()
		: base()
	{
	}

	public List<string> GetAvailablePlayerCustomizations()
	{
		gtLogger.LogError("Customizations.GetAvailablePlayerCustomizations() is not implemented, yet!");
		return null;
	}

	public List<string> GetAvailableNPCCustomizations()
	{
		gtLogger.LogError("Customizations.GetAvailableNPCCustomizations() is not implemented, yet!");
		return null;
	}
}
