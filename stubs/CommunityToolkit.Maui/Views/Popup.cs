// Stand-in for CommunityToolkit.Maui's Popup (not served here): an Element with one View as content that a
// page shows through PopupExtensions. No platform draws it; a host watches Popup.AnyOpened / AnyClosed
// (or OpenPopups) to render the content, and closes it with CloseAsync or DismissByTappingOutsideAsync.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), propertyChanged: OnContentChanged);

    public static readonly BindableProperty SizeProperty =
        BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    static readonly List<Popup> openPopups = new();

    readonly TaskCompletionSource<object> result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Raised after any popup is shown, for a host that renders popups.</summary>
    public static event EventHandler<Popup> AnyOpened;

    /// <summary>Raised after any popup is closed or dismissed.</summary>
    public static event EventHandler<Popup> AnyClosed;

    /// <summary>The popups that are shown, oldest first.</summary>
    public static IReadOnlyList<Popup> OpenPopups
    {
        get
        {
            lock (openPopups)
            {
                return openPopups.ToArray();
            }
        }
    }

    public event EventHandler<PopupOpenedEventArgs> Opened;

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    /// <summary>Requested size of the popup; the default (0,0) lets the content decide.</summary>
    public Size Size
    {
        get => (Size)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>Background colour of the popup window.</summary>
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>Completes with the result the popup was closed with (null when dismissed by a tap outside).</summary>
    public Task<object> Result => result.Task;

    public bool IsOpen
    {
        get
        {
            lock (openPopups)
            {
                return openPopups.Contains(this);
            }
        }
    }

    /// <summary>Closes the popup without waiting for it.</summary>
    public void Close(object result = null) => _ = CloseAsync(result);

    /// <summary>Closes the popup and completes Result with the given value.</summary>
    public async Task CloseAsync(object result = null, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        await OnClosed(result, false, token);
        Hide(result);
    }

    /// <summary>What a tap outside the popup does: nothing when CanBeDismissedByTappingOutsideOfPopup is false,
    /// otherwise the popup goes away and OnClosed runs with wasDismissedByTappingOutsideOfPopup set.</summary>
    public async Task<bool> DismissByTappingOutsideAsync(CancellationToken token = default)
    {
        if (!CanBeDismissedByTappingOutsideOfPopup || !IsOpen)
        {
            return false;
        }

        TakeOffScreen();
        await OnClosed(null, true, token);
        Hide(null);
        return true;
    }

    /// <summary>Runs when the popup closes; the base takes the popup off the screen and completes Result.</summary>
    protected virtual Task OnClosed(object result, bool wasDismissedByTappingOutsideOfPopup, CancellationToken token = default)
    {
        Hide(result);
        return Task.CompletedTask;
    }

    internal void Show(Page page)
    {
        lock (openPopups)
        {
            if (openPopups.Contains(this))
            {
                return;
            }
            openPopups.Add(this);
        }

        Parent = page;
        AnyOpened?.Invoke(this, this);
        Opened?.Invoke(this, new PopupOpenedEventArgs());
    }

    void Hide(object closeResult)
    {
        TakeOffScreen();
        result.TrySetResult(closeResult);
        Parent = null;
    }

    void TakeOffScreen()
    {
        bool wasOpen;
        lock (openPopups)
        {
            wasOpen = openPopups.Remove(this);
        }
        if (wasOpen)
        {
            AnyClosed?.Invoke(this, this);
        }
    }

    static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var popup = (Popup)bindable;
        if (oldValue is View oldView)
        {
            popup.RemoveLogicalChild(oldView);
        }
        if (newValue is View newView)
        {
            popup.AddLogicalChild(newView);
        }
    }
}
