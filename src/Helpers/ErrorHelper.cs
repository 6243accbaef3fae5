/*
 * Formats an error message that names the class and method, with the error text on its own line.
 */
namespace DradaTra.Helpers
{
    internal class ErrorHelper
    {
        public static string ErrorMessage(string className, string method, string error)
        {
            return "Error in - " + className + ", Method - " + method + " \n " + error + " \n";
        }
    }
}
