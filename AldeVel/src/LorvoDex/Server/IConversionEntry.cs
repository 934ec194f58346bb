/*
 * Declares a read-only conversion status; NOT_READY, at 0, is the enum default.
 */
namespace LorvoDex.Server
{
	public enum ConversionEntryStatus
	{
		NOT_READY,
		MISSING,
		OK,
		DOWNLOADING,
		UNKNOWN,
		PENDING_DOWNLOAD,
		ABORT,
		WAIT_FOR_CONVERSION,
		CONVERTING,
		CONVERTED,
		FAILED,
	}

	public interface IConversionEntry
	{
		ConversionEntryStatus Status { get; }
	}
}
