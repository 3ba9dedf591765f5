/*
 * Contract for handling a WinEvent passed in, reporting the outcome as a bool.
 */
namespace EvtBaseLibrary
{
    public interface IEventTranslator
    {
        bool Translate(WinEvent winEvent);
    }
}
