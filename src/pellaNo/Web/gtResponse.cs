using System.Collections.Generic;
using UnityEngine;
namespace pellaNo.Web
{
	public class gtResponse
	{
		public gtResponse(WWW request, Dictionary<string, string> headers, gtWebError error, string statusString, float time, object userData) {}
	}
}
