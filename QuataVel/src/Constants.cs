/*
 * Shared version strings and a 1024 buffer size constant.
 */
namespace QuataVel 
{
    public static class Constants 
    {
        public const string ServerVersion = "10.8.4.*";
        public const string ServerFileVersion = "10.8.4";

        public const int StreamContentBufferSize = 1024;
    }
}
