/*
 * Lifecycle contract for components. It covers an update call, setup after loading, teardown, and
 * hooks before and after scene changes and fade-ins.
 */
namespace pellaNo.Objects
{
	public interface IGtComponent
	{
		gtEventHandler EventHandler { get; }

		void Update();

		void OnPostLoadInit();

		void DestroyComponent();

		void OnPreSceneChange(gtLocationData sceneData);

		void OnPostSceneChange(gtLocationData sceneData);

		void OnPreFadeIn(gtLocationData sceneData);

		void OnPostFadeIn(gtLocationData sceneData);
	}
}
