/*
 * Contract that turns a text into a sample string.
 */
namespace EventEngines
{
    public interface ITextHighlighter
    {
        string GetSample(string text);
    }
}
