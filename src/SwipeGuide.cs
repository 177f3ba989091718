using pellaNo.UI;
using UnityEngine;

/// <summary>
/// Tutorial prompt that asks the player to drag the scene: first in the start direction, then back
/// the other way. The scene camera's moves are counted; once the camera has travelled far enough
/// each way the guide tells the QuestManager it is finished and closes itself.
/// </summary>
public class SwipeGuide : MonoBehaviour
{
	/// <summary>
	/// The way the finger moves. None is 0, the value the QuestManager keeps when no guide is
	/// pending.
	/// </summary>
	public enum Direction
	{
		None,
		Left,
		Right
	}

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private GameObject leftPrompt;

	[SerializeField]
	private GameObject rightPrompt;

	/// <summary>
	/// How far (world units) the camera must move in the asked direction before it counts.
	/// </summary>
	[SerializeField]
	private float requiredDistance = 200f;

	private Direction startDirection = Direction.None;
	private Direction currentDirection = Direction.None;
	private float travelled;
	private SceneCamera sceneCamera;
	private bool finished;

	public void Init(Direction start)
	{
		if (start == Direction.None)
		{
			Finish();
			return;
		}

		startDirection = start;
		finished = false;
		ShowDirection(start);

		gtCanvas canvas = GetComponent<gtCanvas>();
		if (canvas != null)
		{
			canvas.Open();
		}

		if (sceneCamera == null && Camera.main != null)
		{
			sceneCamera = Camera.main.GetComponent<SceneCamera>();
			if (sceneCamera != null)
			{
				sceneCamera.OnMoveCamera += OnCameraMoved;
			}
		}
	}

	/// <summary>
	/// The camera moves opposite to the finger: a swipe to the left moves the camera to the right
	/// (positive x).
	/// </summary>
	public void OnCameraMoved(Vector3 movement)
	{
		if (finished || currentDirection == Direction.None)
		{
			return;
		}

		float along = currentDirection == Direction.Left ? movement.x : -movement.x;
		if (along > 0f)
		{
			travelled += along;
		}

		if (travelled >= requiredDistance)
		{
			if (currentDirection == startDirection)
			{
				ShowDirection(Opposite(startDirection));
			}
			else
			{
				Finish();
			}
		}
	}

	private void ShowDirection(Direction direction)
	{
		currentDirection = direction;
		travelled = 0f;

		if (leftPrompt != null)
		{
			leftPrompt.SetActive(direction == Direction.Left);
		}
		if (rightPrompt != null)
		{
			rightPrompt.SetActive(direction == Direction.Right);
		}
		if (animator != null)
		{
			animator.SetInteger("Direction", (int)direction);
		}
	}

	private void Finish()
	{
		if (finished)
		{
			return;
		}

		finished = true;
		currentDirection = Direction.None;
		Unsubscribe();

		if (GameManager.Instance != null)
		{
			QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
			if (questManager != null)
			{
				questManager.SwipeGuideFinished();
			}
		}

		gtCanvas canvas = GetComponent<gtCanvas>();
		if (canvas != null)
		{
			canvas.Close();
		}
		Destroy(gameObject);
	}

	private static Direction Opposite(Direction direction)
	{
		switch (direction)
		{
			case Direction.Left:
				return Direction.Right;
			case Direction.Right:
				return Direction.Left;
			default:
				return Direction.None;
		}
	}

	private void Unsubscribe()
	{
		if (sceneCamera != null)
		{
			sceneCamera.OnMoveCamera -= OnCameraMoved;
			sceneCamera = null;
		}
	}

	private void OnDestroy()
	{
		Unsubscribe();
	}
}
