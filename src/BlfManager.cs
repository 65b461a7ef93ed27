/*
 * Declares an empty class, hidden from COM, that holds no state.
 */
using System.Runtime.InteropServices;
using AocCommon;

namespace vellaTra
{
	[ComVisibleAttribute(false)]
	public class BlfManager
	{
		public BlfManager()
		{
		}
	}
}
