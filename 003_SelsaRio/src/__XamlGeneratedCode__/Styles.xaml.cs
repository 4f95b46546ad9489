namespace __XamlGeneratedCode__
{
    /// <summary>
    /// Resource dictionary built from the Styles XAML file.
    /// </summary>
    [Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class __TypeE82D0C6635D782E9 : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        /// <summary>
        /// Constructor that invokes InitializeComponent.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        public __TypeE82D0C6635D782E9()
        {
            // Fills this dictionary with the styles declared in Styles.xaml; without this call the
            // dictionary stays empty, so any screen that looks up one of these styles would not
            // find it.
            this.InitializeComponent();
        }
    }
}
