/*
 * Two task categories: quests and projects.
 */
namespace pellaNo.Manager
{
	public enum TaskTypes
	{
		Quest,
		Project
	}
}
