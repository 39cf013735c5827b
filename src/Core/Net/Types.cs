/*
 * Callback and result codes of the network layer: an FTP progress callback that takes an offset
 * and a length and returns a bool, and the states of web codes, service errors, uploads and
 * user-form results.
 */
namespace Fenrinix.Core.Net
{
  public delegate bool FtpClientProgressHandler(long offset, long length);

  /// <summary>
  /// Unknown is 0, so a default-initialized field reads Unknown.
  /// </summary>
  public enum WebCodeStatus { Unknown = 0, Valid = 1 }

  public enum WebServiceExceptionCode { Unknown, InvalidData, NoConnection, InvalidCredential, InactiveCredential, InvalidParameters }

  public enum WebUploadState { WaitingForFile, WaitingForCash, Uploaded, Blocked, Completed }

  public enum WebUserResult { OK, Unknown, ValidateEmail, InvalidUsername, InvalidPassword, InvalidEmail, InvalidFirstName, InvalidLastName, InvalidStreet, InvalidZipCode, InvalidCity, InvalidCountry, InvalidPhone }
}
