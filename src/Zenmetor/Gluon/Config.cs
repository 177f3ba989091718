/*
 * Holds the client's protocol version and SDK version string as compile-time constants, along with
 * connection strings for each deployment stage. It also has two mutable static fields that hold
 * the connection strings in use.
 */
namespace zenmetor.Gluon
{
	public static class Config
	{
		public const int protocolVersion = 1;

		public const string clientSdkVersion = "2.54";

		public const string edgeUriStage1 = "stage1-edge.example:4024";

		public const string edgeUriStage2 = "stage2-edge.example:4024";

		public const string edgeUriPreProd = "203.0.113.10:4024";

		public const string edgeUriProd = "prod-edge.example:4024";

		public const string edgeDistribtorUriLocal = "lb.local.edge.example:8015/edgeServer";

		public const string edgeDistribtorUriStage1 = "lb.stage1.edge.example:8015/edgeServer";

		public const string edgeDistribtorUriStage2 = "lb.stage2.edge.example:8015/edgeServer";

		public const string edgeDistribtorUriPreProd = "preprod-lb.example:8015/edgeServer";

		/// <summary>
		/// These distributor entries hold only a short host prefix with no port or path, unlike the
		/// full entries above. The common suffix below starts with a dot and carries both a port
		/// and a path.
		/// </summary>
		public const string edgeDistribtorUriDev = "lb.dev";

		public const string edgeDistribtorUriTest = "lb.test";

		public const string edgeDistribtorUriLoad = "lb.load";

		public const string edgeDistribtorUriCert = "lb.cert";

		public const string edgeDistribtorUriSub = "lb.sub";

		public const string edgeDistribtorUriProd = "lb.prod";

		public const string edgeDistribtorUriCommon = ".edge.example:8015/edgeServer";

		/// <summary>
		/// Both static fields start as null and keep that value until other code assigns them;
		/// nothing in this class picks a value.
		/// </summary>
		public static string edgeUri;

		public static string edgeDistribtorUri;
	}
}
