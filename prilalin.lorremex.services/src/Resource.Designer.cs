using Microsoft.Extensions.Logging;

namespace prilalin.lorremex.services;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
