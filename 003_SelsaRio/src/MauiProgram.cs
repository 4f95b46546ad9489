namespace SelsaRio;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app the phone starts: App, with the Roboto font under the alias the pages use.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("Roboto-Regular.ttf", "Roboto_Regular");
            });

        return builder.Build();
    }
}
