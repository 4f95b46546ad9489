namespace SelsaRio.Resources.Styles
{
    /// <summary>
    /// Resource dictionary built from the Styles XAML file.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Styles : ResourceDictionary
    {
        public Styles()
        {
            // Fills this dictionary with the styles declared in Styles.xaml; without this call the
            // dictionary stays empty, so any screen that looks up one of these styles would not
            // find it.
            this.InitializeComponent();
        }
    }
}
