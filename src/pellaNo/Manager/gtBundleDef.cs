using System;

namespace pellaNo.Manager
{
	/// <summary>
	/// A downloadable asset bundle or video: where it is and which version. Level packs also say from which player
	/// level they are wanted, whether the game waits for them (immediate) and whether it restarts once they are in.
	/// </summary>
	[Serializable]
	public class gtBundleDef
	{
		public string url = string.Empty;
		public int version;
		/// <summary>Comes from a developer's web build rather than the soft update list.</summary>
		public bool isWebBuild;
		/// <summary>The game restarts once this (background) level pack has been downloaded.</summary>
		public bool requiresRestart;
		/// <summary>Level packs: the player level from which the pack is wanted.</summary>
		public int level;
		/// <summary>Level packs: loading waits for it (else it downloads in the background).</summary>
		public bool immediate;

		public gtBundleDef()
		{
		}

		public gtBundleDef(string url, int version, bool isWebBuild)
		{
			this.url = url ?? string.Empty;
			this.version = version;
			this.isWebBuild = isWebBuild;
		}

		/// <summary>Same url (case aside) and version.</summary>
		public bool IsSameAs(string otherUrl, int otherVersion)
		{
			return version == otherVersion && string.Equals(url, otherUrl, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return string.Format("[gtBundleDef {0} v{1}]", url, version);
		}
	}
}
