/*
 * Event data carrying an error's message text to its listeners.
 */
namespace Everly {
    public class ErrorEventArgs : System.EventArgs {
        public string message { get; set; }
    }
}
