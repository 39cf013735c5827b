using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Fenrinix;

namespace Fenrinix.Win32
{
    /// <summary>
    /// Win32 calls used by the application.
    /// </summary>
    public class External
    {
        public const int WM_SETREDRAW = 0x000B;

        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>操作文件夹，可实现复制，移动，删除，重命名，其中复制和移动可实现进度</summary>
        ///<param name="lpFileOp">结构 = new SHFILEOPSTRUCT变量struct也就是shell32中定义的结构</param>
        ///<returns>如果为0为成功，非零为失败</returns>
        [DllImport("Shell32.Dll")]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        //删除
        public const int FO_DELETE = 3;
        /// <summary>
        /// Combined with FO_DELETE, the shell moves the item to the recycle bin instead of removing
        /// it for good.
        /// </summary>
        public const int FOF_ALLOWUNDO = 0x40;//操作允许时存储到回收站中

        [DllImport("Shell32.dll")]
        public static extern int SHUpdateRecycleBinIcon();
        /// <summary>
        /// Moves a file or directory to the trash can.
        /// </summary>
        /// <param name="location">
        /// The full path of the file or directory to move to the trash can.
        /// </param>
        public static bool MoveToTrash(string location) {
            // Any exception is written to the console and reported as false.
            try {
                SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
                fileop.wFunc = FO_DELETE;
                fileop.pFrom = location + '\0';
                fileop.fFlags = FOF_ALLOWUNDO;
                // Off Windows there is no shell: the stand-in moves the item to the desktop's trash.
                bool shell = Environment.OSVersion.Platform == PlatformID.Win32NT;
                int ret = shell ? SHFileOperation(ref fileop) : RecycleBin.SHFileOperation(ref fileop);
                // A nonzero result means the operation failed, and false is returned.
                if (ret == 0) {
                    //删除成功，刷新回收站。
                    if (shell)
                        SHUpdateRecycleBinIcon();
                    return true;
                }
            } catch (Exception e) {
                Console.WriteLine( "{0}", e );
            }
            return false;
        }
    }
}
