/*
 * Delegates for a progress dialog's work and a login dialog's close attempt.
 */
using Fenrinix.Core.Net;

namespace Fenrinix.Gui.Dialogs
{
  public delegate void ProgressHandler(ProgressDialog dialog, object contextInfo);
  public delegate bool UserLoginDialogTryCloseEventHandler(UserLoginDialog dialog, WebCredential credential);
}
