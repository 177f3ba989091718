using UnityEngine;
using System;
using System.Collections.Generic;

namespace pellaNo.Web
{
	/// <summary>
	/// The answer to a gtRequest, handed to its completion callback. StatusCode is the HTTP status of the answer,
	/// or 0 when there was none (the server could not be reached, or the request timed out).
	/// </summary>
	public class gtResponse
	{
		private readonly WWW request;
		private readonly Dictionary<string, string> headers;
		private readonly gtWebError error;
		private readonly string statusString;
		private readonly object userData;
		private readonly int statusCode;

		public gtResponse(WWW request, Dictionary<string, string> headers, gtWebError error, string statusString, float time, object userData)
		{
			this.request = request;
			this.headers = headers ?? new Dictionary<string, string>();
			this.error = error;
			this.statusString = statusString;
			this.userData = userData;
			this.statusCode = (request != null && request.isDone) ? ParseStatusCode(this.headers) : 0;
		}

		/// <summary>The HTTP status code, 0 without an answer.</summary>
		public int StatusCode
		{
			get { return statusCode; }
		}

		/// <summary>The body of the answer as text (empty without an answer).</summary>
		public string ResponseString
		{
			get { return (request != null && request.isDone) ? request.text : string.Empty; }
		}

		/// <summary>The body of the answer (empty without an answer).</summary>
		public byte[] ResponseBytes
		{
			get { return (request != null && request.isDone) ? request.bytes : new byte[0]; }
		}

		/// <summary>The error the server described in its answer, if any.</summary>
		public gtWebError Error
		{
			get { return error; }
		}

		public WWW WWWRequest
		{
			get { return request; }
		}

		public object UserData
		{
			get { return userData; }
		}

		public bool Succeeded
		{
			get { return statusCode == 200; }
		}

		/// <summary>
		/// The failure text of the request ("404 Not Found", "Cannot connect to destination host", ...), else the
		/// status line of the answer.
		/// </summary>
		public string GetStatusString()
		{
			if (!string.IsNullOrEmpty(statusString))
			{
				return statusString;
			}
			string status;
			if (TryGetHeader(headers, "STATUS", out status))
			{
				return status;
			}
			return string.Empty;
		}

		public override string ToString()
		{
			return string.Format("[gtResponse {0} {1}]", statusCode, GetStatusString());
		}

		private static bool TryGetHeader(Dictionary<string, string> headers, string name, out string value)
		{
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					value = header.Value;
					return true;
				}
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Reads the code from a status line such as "HTTP/1.1 200 OK"; 0 without one.
		/// </summary>
		private static int ParseStatusCode(Dictionary<string, string> headers)
		{
			string status;
			if (!TryGetHeader(headers, "STATUS", out status) || string.IsNullOrEmpty(status))
			{
				return 0;
			}
			string[] parts = status.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int code;
			if (parts.Length >= 2 && int.TryParse(parts[1], out code))
			{
				return code;
			}
			return 0;
		}
	}

	/// <summary>
	/// Whether a request could be sent: made from the error code that gtRequest.Send returns.
	/// </summary>
	public struct gtResponseStatus : IEquatable<gtResponseStatus>
	{
		public static readonly gtResponseStatus OK = new gtResponseStatus(gtErrorCode.Success);

		private readonly gtErrorCode code;

		public gtResponseStatus(gtErrorCode code)
		{
			this.code = code;
		}

		public static implicit operator gtResponseStatus(gtErrorCode code)
		{
			return new gtResponseStatus(code);
		}

		public static bool operator ==(gtResponseStatus a, gtResponseStatus b)
		{
			return a.code == b.code;
		}

		public static bool operator !=(gtResponseStatus a, gtResponseStatus b)
		{
			return a.code != b.code;
		}

		public bool Equals(gtResponseStatus other)
		{
			return code == other.code;
		}

		public override bool Equals(object obj)
		{
			return obj is gtResponseStatus && Equals((gtResponseStatus)obj);
		}

		public override int GetHashCode()
		{
			return (int)code;
		}

		public override string ToString()
		{
			return code.ToString();
		}
	}
}
