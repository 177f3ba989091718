/*
 * Exposes the visual properties a tween can drive on a game object, such as alpha, colour,
 * positions, scale and sizes. It also has fade hooks and methods to add and remove listeners for
 * the object's destruction.
 */
using UnityEngine;

namespace pellaNo
{
	public interface IGtTweenable
	{
		GameObject gameObject { get; }

		float Alpha { get; set; }

		Color Colour { get; set; }

		Vector3 Position { get; set; }

		Vector3 LocalPosition { get; set; }

		Vector2 AnchoredPosition { get; set; }

		Vector3 LocalScale { get; set; }

		Vector2 SizeDelta { get; set; }

		Vector2 Dimensions { get; set; }

		void OnFadeTween(float fadeAmount);

		void OnChildAlphaTween(float alpha, float progress);

		void RemoveDestroyListener(object listener, gtEventHandler.CallbackFunction callback);

		void AddDestroyListener(object listener, gtEventHandler.CallbackFunction callback);
	}
}
