/*
 * Shell container whose layout comes from its XAML, loaded by the constructor.
 */
namespace SelsaRio {
    public partial class AppShell : Shell {
        public AppShell() {
            InitializeComponent();
        }
    }
}
