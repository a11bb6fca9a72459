/*
 * Enumerates download outcomes: DownloadOk is zero, and every other member is a failure reason
 * numbered implicitly in declaration order.
 */
namespace Torrino.Shared.Web.Api;

public enum DownloadResult
{
    DownloadOk = 0,
    FileHashIncorrect,
    FileHashNullOrEmpty,
    FileSizeZero,
    ServerMissingFile,
    MissingFilePart,
    FilesDontMatchSize,
    FilesDontMatchHash,
    DownloadFailed,
    DestinationFileFailed,
    DestinationNullOrEmpty,
    ProxyFailed,

    ExternalDownloaderFailed,
    ExternalDownloaderException,
    ExternalDownloaderExitCodeInvalid,

    EternalDownloaderTimeOut

}
