/*
 * Serializable choice between the Set and Change modes of a variable update.
 */
using System;

namespace pellaNo.Manager
{
	[Serializable]
	public enum VarChangeType
	{
		Set,
		Change
	}
}
