#pragma warning disable 1591
namespace prilalin.lorremex {
	
	
	/// <summary>
	/// Almacena referencias constantes a los recursos del proyecto.
	///El contenedor de referencias constantes generado automáticamente contiene
    ///todos ellos. Nunca debe editar manualmente este archivo.
	/// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Mono.Android.Resource.Designer", "17.0.0.0")]
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
