// Stand-in for the POS host's popups (the host program is not rebuilt): they go to the console.
using System;

namespace Samba.Presentation.Common.Services
{
    /// <summary>
    /// Shows messages to the user.
    /// </summary>
    public class InteractionService
    {
        public static InteractionService UserIntraction { get; } = new InteractionService();

        /// <summary>
        /// Writes the title and the content; name, colour and the last two options are the host
        /// screen's own.
        /// </summary>
        public void DisplayPopup(string name, string title, string content, string headerColor, object x, object y)
        {
            Console.WriteLine($"{title}: {content}");
        }
    }
}
