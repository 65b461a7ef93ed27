using System.Runtime.InteropServices;
using lanralinCommon;

namespace vellaTra
{
	/// <summary>
	/// Holds no state and does nothing when constructed.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class BlfManager
	{
		public BlfManager()
		{
		}
	}
}
