/*
 * Has no state; an instance carries nothing beyond its type.
 */
namespace HttpLogBrowser.ViewModels
{
    public class InitUIMessage
    {
        public InitUIMessage() { }
    }
}
