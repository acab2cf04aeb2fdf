using System;

namespace BLL
{
	/// <summary>
	/// Base of the business-layer classes, so that a caller can hold one in a using block.
	/// It holds no resources of its own: each job disposes the connection and adapter it is
	/// handed on the ldclasslibrary object.
	/// </summary>
	public class BllDisposable : IDisposable
	{
		public void Dispose()
		{
		}
	}
}
