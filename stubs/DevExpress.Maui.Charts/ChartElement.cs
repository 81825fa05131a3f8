// Stand-in for DevExpress.Maui.Charts (not served here): common base of the chart's parts, passing the
// chart's BindingContext down to the parts set as its properties (axes, ranges, titles, data adapter).
using Microsoft.Maui.Controls;

namespace DevExpress.Maui.Charts;

public abstract class ChartElement : BindableObject
{
    readonly List<BindableObject> parts = new();

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var part in parts)
        {
            SetInheritedBindingContext(part, BindingContext);
        }
    }

    protected void AddPart(BindableObject part)
    {
        parts.Add(part);
        SetInheritedBindingContext(part, BindingContext);
    }

    protected static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var owner = (ChartElement)bindable;
        if (oldValue is BindableObject oldPart)
        {
            owner.parts.Remove(oldPart);
        }
        if (newValue is BindableObject newPart)
        {
            owner.AddPart(newPart);
        }
    }
}
