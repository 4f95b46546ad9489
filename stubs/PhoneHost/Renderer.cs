// Stands in for the phone: a device and a renderer, not rebuilt. This is the least of a renderer
// that MAUI needs to run the app's pages: a handler with a MauiContext for the application, its
// window and the shell (so Shell builds pages from ContentTemplate and routes), whose services add
// the phone's dispatcher and an animation manager driven by the main loop.
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

sealed class PhoneContext(IServiceProvider app, IDispatcher dispatcher, IAnimationManager animations) : IMauiContext, IServiceProvider
{
    public IServiceProvider Services => this;

    public IMauiHandlersFactory Handlers => (IMauiHandlersFactory)app.GetService(typeof(IMauiHandlersFactory))!;

    public object? GetService(Type serviceType)
        => serviceType == typeof(IDispatcher) ? dispatcher
        : serviceType == typeof(IAnimationManager) ? animations
        : app.GetService(serviceType);
}

/// <summary>A handler with no platform view behind it: it only carries the MauiContext.</summary>
sealed class PhoneHandler(IMauiContext context) : IViewHandler
{
    public object? PlatformView => this;

    public IElement? VirtualView { get; private set; }

    IView? IViewHandler.VirtualView => VirtualView as IView;

    public IMauiContext? MauiContext { get; private set; } = context;

    public bool HasContainer { get; set; }

    public object? ContainerView => null;

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => VirtualView = view;

    public void UpdateValue(string property) { }

    public void Invoke(string command, object? args = null) { }

    public void DisconnectHandler() => VirtualView = null;

    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

    public void PlatformArrange(Rect frame) { }
}
