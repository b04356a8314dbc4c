// Starts ClickMania Free on the stand-in phone and passes it the taps read from standard input, one a line
// ("tap NAME", "tap CANVAS COLUMN ROW", "back"), printing the screen after each; the end of input backs out.
using System;
using ClickManiaFreeApp;
using PhoneStandIn;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // Backing out after the last page closes the app and stops its UI thread, so no screen
            // can be read after that.
            var phone = Phone.Start<App>();
            Console.WriteLine(phone.Screen() + Environment.NewLine);
            string line;
            while (phone.Running && (line = Console.ReadLine()) != null)
            {
                phone.Input(line);
                // The UI thread stops with the app, so a closed app's screen is never read.
                Console.WriteLine((phone.Running ? phone.Screen() : "(closed)") + Environment.NewLine);
            }
            // At the end of input, back is pressed until the app closes, which raises Closing and
            // saves the settings.
            while (phone.Running)
            {
                phone.Input("back");
            }
        }
    }
}
