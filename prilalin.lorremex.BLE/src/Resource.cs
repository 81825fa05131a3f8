/*
 * Inherits the Android resource designer class, exposing it under this namespace.
 */
namespace prilalin.lorremex.BLE
{
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
		public Resource()
		{
		}
	}
}
