using System;

namespace CyviNo.Dat
{
	/// <summary>
	/// A UDB query failed; the inner exception holds the database error.
	/// </summary>
	public class DatException : Exception
	{
		public DatException(string message, Exception innerException) : base(message, innerException) { }
	}
}
