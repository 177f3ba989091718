/*
 * Contract for a social login provider: auth token, id, name, status, and a login callback
 * reporting success.
 */
using System;

namespace zenmetor.Gluon
{
	public interface FacebookWrapper
	{
		string auth { get; }
		string id { get; }
		string name { get; }

		FacebookStatus status { get; }

		void Login(Action<bool> onFacebookLoggedIn);
		void Logout();
	}
}
