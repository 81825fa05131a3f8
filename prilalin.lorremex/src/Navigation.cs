namespace prilalin.lorremex;

/// <summary>
/// What a page's view model offers its page: whether it is busy, and its own way back.
/// </summary>
public interface IPrilalinViewModel
{
    bool IsBusy();
    Task NavigateBack();
}

/// <summary>
/// Receives the data a page was opened with.
/// </summary>
public interface INavigableTo
{
    Task OnNavigatedTo(object parameters);
}

/// <summary>
/// Receives the data the page above it returned with when it closed.
/// </summary>
public interface INavigableBack
{
    Task OnNavigatedBack(object parameters);
}

/// <summary>
/// Receives the data a popup was opened with.
/// </summary>
public interface IPopupNavigableTo
{
    Task OnNavigatedTo(object parameters);
}
