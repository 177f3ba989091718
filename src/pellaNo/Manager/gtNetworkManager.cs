using pellaNo.Objects;
namespace pellaNo.Manager
{
	public class gtNetworkManager : gtComponent
	{
	}
}
