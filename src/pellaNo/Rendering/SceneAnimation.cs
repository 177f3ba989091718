/*
 * Serializable description of a named frame range with a weight, a random weight range and the
 * customization names it excludes.
 */
using System;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SceneAnimation
	{
		public string name;

		public int startFrame;

		public int endFrame;

		public float weight;

		public float minRandomWeight;

		public float maxRandomWeight;

		public string[] excludeCustomizations = new string[0];
	}
}
