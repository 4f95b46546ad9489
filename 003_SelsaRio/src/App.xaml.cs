/*
 * Builds the application, running handler setup before making an AppShell the main page.
 */
namespace SelsaRio {

    public partial class App : Application {
        public App() {
            InitializeComponent();
            SetHandlers();

            MainPage = new AppShell();
        }

        private void SetHandlers() {
        }


    }
}
