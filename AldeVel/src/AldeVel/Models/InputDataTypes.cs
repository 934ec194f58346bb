/*
 * Four input data kinds, with implicit values 0 to 3.
 */
namespace AldeVel.Models
{
    public enum InputDataTypes
    {
        MediaLibraryFolder,
        Rss,
        Output,
        Internal
    }
}
