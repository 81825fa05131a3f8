namespace prilalin.lorremex.Components.Models;

/// <summary>
/// How GenericEditPopup lets the user edit a value: a text, a number, a URL, or a choice from a
/// list.
/// </summary>
public enum FormItemType
{
	PlainEntry,
	NumericEntry,
	UrlEntry,
	Picker,
}
