using System;

namespace pellaNo.Objects
{
	/// <summary>
	/// An error of the framework, carrying the framework's error code (BadOperation when none is given).
	/// </summary>
	public class gtException : Exception
	{
		private readonly gtErrorCode errorCode;

		public gtException(string message)
			: this(message, gtErrorCode.BadOperation)
		{
		}

		public gtException(string message, gtErrorCode errorCode)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1}): {2}", GetType().Name, errorCode, base.ToString());
		}
	}

	/// <summary>
	/// An error of the tween system, such as adding a tween before the tweener exists.
	/// </summary>
	public class gtTweenException : gtException
	{
		public gtTweenException(string message, gtErrorCode errorCode)
			: base(message, errorCode)
		{
		}
	}
}
