namespace pellaNo
{
	/// <summary>
	/// String helpers reached as extension methods, e.g. "popup_text:iap_fail".Hash() for a
	/// list manager key.
	/// </summary>
	public static class gtStringExtensions
	{
		/// <summary>
		/// Same value as gtHelpers.Hash(str): null or empty gives gtHelpers.UninitializedHash.
		/// </summary>
		public static int Hash(this string str)
		{
			return gtHelpers.Hash(str);
		}
	}
}
