// STAND-IN for the Windows shell's recycle bin (SHFileOperation with FO_DELETE | FOF_ALLOWUNDO),
// which Mono does not have. The file or folder goes to this machine's desktop trash, in the
// freedesktop.org layout under the user's local data folder: Trash/files/NAME, and
// Trash/info/NAME.trashinfo with the original path and the deletion date. A NAME already in the
// trash gets a number. It answers as SHFileOperation does: 0 on success.
using System;
using System.IO;

namespace Fenrinix.Win32
{
	public static class RecycleBin
	{
		public static int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp)
		{
			string location = Path.GetFullPath(lpFileOp.pFrom.TrimEnd('\0')).TrimEnd(Path.DirectorySeparatorChar);
			if (!File.Exists(location) && !Directory.Exists(location))
				return 2;
			string trash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Trash");
			string files = Directory.CreateDirectory(Path.Combine(trash, "files")).FullName;
			string info = Directory.CreateDirectory(Path.Combine(trash, "info")).FullName;
			string name = Path.GetFileName(location);
			for (int i = 2; File.Exists(Path.Combine(files, name)) || Directory.Exists(Path.Combine(files, name)) || File.Exists(Path.Combine(info, name + ".trashinfo")); i++)
				name = Path.GetFileNameWithoutExtension(location) + "." + i + Path.GetExtension(location);
			File.WriteAllText(Path.Combine(info, name + ".trashinfo"), string.Format(
				"[Trash Info]\nPath={0}\nDeletionDate={1:yyyy-MM-ddTHH:mm:ss}\n", Uri.EscapeUriString(location), DateTime.Now));
			if (Directory.Exists(location))
				Directory.Move(location, Path.Combine(files, name));
			else
				File.Move(location, Path.Combine(files, name));
			return 0;
		}
	}
}
