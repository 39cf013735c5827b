/*
 * A minimal FTP client over raw sockets. The control connection is opened lazily by Login, which
 * each file operation calls first. Commands go out as ASCII lines, and the numeric reply decides
 * whether the step succeeded. Replies are read into connectionReply through a line buffer that
 * keeps any bytes past the current line for the next read. Listings and transfers open a
 * passive-mode data socket before the transfer command, stream through the shared 512-byte buffer
 * until the server closes that socket, then read the closing reply on the control connection. The
 * file operations catch their errors and report failure as false, null or zero.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Net
{
    public class FtpClient : IDisposable
    {
        public enum ConnectionTypes { Passive, Active }
        /// <summary>
        /// Size of the one buffer shared by control-reply reads and data transfers; each Receive or
        /// file Read moves at most this many bytes.
        /// </summary>
        protected const int BlockSize = 512;
        public readonly FtpInfo Info;
        protected byte[] buffer;
        protected Socket connection;
        /// <summary>
        /// Remote directory last entered with CWD. It survives Close so the next Login can re-enter
        /// it, and it lets SelectDirectory skip a CWD to the same path.
        /// </summary>
        protected string connectionPath;
        /// <summary>
        /// Full final line of the latest reply, code included and trailing carriage return kept;
        /// ThrowIOException and the SIZE and PASV parsers read it.
        /// </summary>
        protected string connectionReply;
        /// <summary>
        /// Text received on the control socket but not yet consumed as a line. It is cleared on
        /// Close so a new session never parses leftovers from the old one.
        /// </summary>
        private string pendingReply;
        protected ConnectionTypes connectionType;

        #region Creator & Destructor

        /// <summary>
        /// Creates an unconnected client; nothing touches the network until Login, and the
        /// data-connection mode starts as Passive.
        /// </summary>
        public FtpClient(FtpInfo info)
        {
            Info = info;
            buffer = new byte[BlockSize];
            connection = null;
            connectionPath = "";
            connectionReply = "";
            pendingReply = "";
            connectionType = ConnectionTypes.Passive;
        }

        /// <summary>
        /// The finalizer also goes through Logout, which sends QUIT if a control socket is still
        /// open.
        /// </summary>
        ~FtpClient() { Dispose(false); }

        #endregion

        public ConnectionTypes
            ConnectionType
        {
            get { return connectionType; }
            // Changing the mode drops the current session so the next operation logs in again;
            // assigning the same value keeps the connection.
            set
            {
                if (connectionType != value)
                {
                    Logout();
                    connectionType = value;
                }
            }
        }

        #region Session

        /// <summary>
        /// Returns true at once while a control socket exists; otherwise it connects, authenticates
        /// and restores the remembered directory. Any failure closes the socket and yields false
        /// instead of throwing, so callers simply skip their work.
        /// </summary>
        public bool Login()
        {
            if (connection != null) return true;

            try
            {
                // Uses the first IPv4 address of the host. If there is none, Array.Find gives
                // null, the IPEndPoint constructor throws, and the outer catch returns false.
                IPEndPoint endPoint = new IPEndPoint(Array.Find(Dns.GetHostEntry(Info.Host).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork), Info.Port);
                connection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                connection.SendTimeout = 60000;
                try { connection.Connect(endPoint); }
                catch (Exception)
                {
                    throw new IOException("Couldn't connect to the server");
                }

                // The server must greet with 220 before any command is sent.
                if (ReadReply() != 220)
                {
                    Logout();
                    ThrowIOException();
                }

                // 230 means the user is already logged in. 331 asks for a password, and PASS is
                // skipped when Info.Password is empty, in which case the session continues without
                // sending it.
                switch (SendCommand("USER " + Info.Username))
                {
                    case 230:
                        break;
                    case 331:
                        if (!String.IsNullOrEmpty(Info.Password))
                        {
                            switch (SendCommand("PASS " + Info.Password))
                            {
                                case 202:
                                    break;
                                case 230:
                                    break;
                                default:
                                    ThrowIOException();
                                    break;
                            }
                        }
                        break;
                    default:
                        ThrowIOException();
                        break;
                }

                switch (connectionType)
                {
                    case ConnectionTypes.Passive:
                        if (SendCommand("PASV") == 202) ThrowIOException();

                        break;
                    case ConnectionTypes.Active:
                        break;
                }

                // connectionPath is cleared first so SelectDirectory does not treat the remembered
                // path as already current and actually sends CWD. An empty remembered path matches
                // the cleared value, so nothing is sent.
                string path = connectionPath;
                connectionPath = "";
                SelectDirectory(path);

                return true;
            }
            catch (Exception)
            {
                // Close is used rather than Logout, so no QUIT is attempted on a session that
                // failed partway.
                Close();
            }
            return false;
        }

        /// <summary>
        /// Sends QUIT when connected and ignores any error from it. The socket is closed in every
        /// case, the result is always true, and connectionPath is kept.
        /// </summary>
        public bool Logout()
        {
            try
            {
                if (connection != null) SendCommand("QUIT");
            }
            catch (Exception)
            {
            }
            finally
            {
                Close();
            }

            return true;
        }

        #endregion

        public string[] FileList(string remoteDir)
        {
            return FileList(remoteDir, null);
        }

        /// <summary>
        /// With a mask the names come from NLST mask, otherwise from LIST in whatever line format
        /// the server uses. Returns null on any failure, including a directory that CWD rejects.
        /// </summary>
        public string[] FileList(string remoteDir, string mask)
        {
            try
            {
                if (Login() && SelectDirectory(remoteDir))
                {
                    // The data socket is opened before the listing command, because the server
                    // sends the listing over it once the command is accepted.
                    Socket socket = GetDataConnection();
                    char[] delim = { '\n' };

                    string response = "";
                    string[] result;
                    int bytes;

                    switch (SendCommand(mask != null ? "NLST " + mask : "LIST"))
                    {
                        case 125: break;
                        case 150: break;
                        default:
                            ThrowIOException();
                            break;
                    }

                    // Reads until Receive returns 0, which happens once the server has closed the
                    // data socket after the last byte.
                    do
                    {
                        bytes = socket.Receive(buffer, buffer.Length, SocketFlags.None);
                        response += Encoding.ASCII.GetString(buffer, 0, bytes);
                    } while (bytes > 0);

                    // Splitting on LF and trimming each entry also strips CR: "a\r\nb\r\n" trims
                    // to "a\r\nb", splits into "a\r" and "b", and trims to "a" and "b". An empty
                    // listing yields one empty string.
                    result = response.Trim().Split(delim);

                    for (int i = 0; i < result.Length; i++)
                        result[i] = result[i].Trim();

                    socket.Close();

                    // A 226 on the control connection confirms the listing transfer finished.
                    if (ReadReply() != 226)
                        ThrowIOException();

                    return result;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the number from a 213 reply: "213 1024" parses to 1024 after the code and space
        /// are skipped, and the trailing CR is accepted as whitespace. Any failure, including a
        /// missing file, gives 0, the same as an empty file.
        /// </summary>
        public long FileSize(string remoteFile)
        {
            long n = 0;

            try
            {
                if (Login())
                    if (SendCommand("SIZE " + remoteFile) == 213)
                        n = long.Parse(connectionReply.Substring(4));
                    else
                        ThrowIOException();
            }
            catch (Exception)
            {
                n = 0;
            }

            return n;
        }

        /// <summary>
        /// DELE must be answered with 250; any other reply or error gives false.
        /// </summary>
        public bool DeleteFile(string remoteFile)
        {
            try
            {
                if (Login())
                {
                    if (SendCommand("DELE " + remoteFile) != 250)
                        ThrowIOException();

                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public bool DownloadFile(string remoteFile, string localFile)
        {
            return DownloadFile(remoteFile, localFile, true);
        }

        /// <summary>
        /// With resume, an existing local file is continued from its current length via REST;
        /// without it, the file is truncated and fetched whole. Errors are logged at debug level
        /// and reported as false.
        /// </summary>
        public bool DownloadFile(string remoteFile, string localFile, bool resume)
        {
            try
            {
                if (Login())
                {
                    SendBinaryModeCommand();

                    FileStream localStream = null;
                    Socket dataStream = null;

                    long offset;
                    int n;

                    // A missing local file and its folder are created empty, so both the
                    // FileMode.Open and the FileMode.Truncate opens below succeed.
                    if (!File.Exists(localFile))
                    {
                        string folder = Path.GetDirectoryName(localFile);
                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                        File.Create(localFile).Close();
                    }

                    try
                    {
                        dataStream = GetDataConnection();
                        localStream = new FileStream(localFile, resume ? FileMode.Open : FileMode.Truncate);

                        if (resume)
                        {
                            // Example: 4096 bytes already on disk sends REST 4096 and appends from
                            // that position; a 0-byte file sends no REST.
                            offset = localStream.Length;

                            if (offset > 0)
                            {
                                if (SendCommand("REST " + offset) != 350)
                                    ThrowIOException();

                                localStream.Seek(offset, SeekOrigin.Begin);
                            }
                        }
                        else offset = 0;

                        // 125 or 150 means the server is starting the transfer on the data socket
                        // that is already open.
                        switch (SendCommand("RETR " + remoteFile))
                        {
                            case 125: break;
                            case 150: break;
                            default:
                                ThrowIOException();
                                break;
                        }

                        do
                        {
                            n = dataStream.Receive(buffer, buffer.Length, SocketFlags.None);
                            localStream.Write(buffer, 0, n);
                        } while (n > 0);

                        localStream.Close();

                        // The data socket is closed before the final reply is read; both 226 and
                        // 250 count as success.
                        if (dataStream.Connected) dataStream.Close();

                        switch (ReadReply())
                        {
                            case 226:
                                break;
                            case 250:
                                break;
                            default:
                                ThrowIOException();
                                break;
                        }

                        return true;
                    }
                    finally
                    {
                        // Runs on every exit, so whatever was opened is closed even after an
                        // exception partway through.
                        if (localStream != null) localStream.Close();
                        if (dataStream != null) dataStream.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Debug(exception);
            }
            return false;
        }

        public bool UploadFile(string remoteFile, string localFile)
        {
            return UploadFile(remoteFile, localFile, true);
        }

        public bool UploadFile(string remoteFile, string localFile, bool resume)
        {
            return UploadFile(remoteFile, localFile, resume, null);
        }

        /// <summary>
        /// handler receives (bytesSent, totalLength) once before sending and again after every
        /// block. If it returns false, the loop stops, the final reply is still read, and the
        /// method returns false.
        /// </summary>
        public bool UploadFile(string remoteFile, string localFile, bool resume, FtpClientProgressHandler handler)
        {
            try
            {
                if (Login())
                {
                    // The data socket is set up before TYPE, SIZE, REST and STOR, which all travel
                    // on the control connection.
                    Socket socket = GetDataConnection();
                    long offset = 0, length;
                    bool result = true;
                    int n;

                    if (resume)
                    {
                        try
                        {
                            SendBinaryModeCommand();
                            // FileSize already turns failures into 0, so a missing remote file is
                            // uploaded from the start.
                            offset = FileSize(remoteFile);
                        }
                        catch (Exception)
                        {
                            offset = 0;
                        }
                    }
                    else
                        SendBinaryModeCommand();

                    // REST and the local Seek use the same offset, so only the tail is sent. With
                    // 1024 bytes on the server and a 3000-byte local file, 1976 bytes go out:
                    // three full 512-byte blocks and one of 440.
                    if (offset > 0 && SendCommand("REST " + offset) != 350)
                        ThrowIOException();

                    switch (SendCommand("STOR " + remoteFile))
                    {
                        case 125: break;
                        case 150: break;
                        default:
                            ThrowIOException();
                            break;
                    }

                    // FileShare.None stops other handles from opening the local file during the
                    // upload; 32000 is the stream's internal buffer size.
                    using (FileStream stream = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.None, 32000))
                    {
                        length = stream.Length;

                        if (handler != null)
                            handler(offset, length);

                        if (offset > 0)
                            stream.Seek(offset, SeekOrigin.Begin);

                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            socket.Send(buffer, n, SocketFlags.None);
                            offset += n;

                            if (handler != null && !handler(offset, length))
                            {
                                result = false;
                                break;
                            }
                        }
                    }

                    if (socket.Connected)
                        socket.Close();

                    // The data socket is closed first, because its end marks the end of the stored
                    // data before the server's final reply.
                    switch (ReadReply())
                    {
                        case 226:
                            break;
                        case 250:
                            break;
                        default:
                            ThrowIOException();
                            break;
                    }

                    return result;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Rename is a two-step exchange: RNFR must get 350 before RNTO is sent, and RNTO must get
        /// 250.
        /// </summary>
        public bool RenameFile(string remoteFile, string filename)
        {
            try
            {
                if (Login())
                {
                    if (SendCommand("RNFR " + remoteFile) != 350)
                        ThrowIOException();

                    if (SendCommand("RNTO " + filename) != 250)
                        ThrowIOException();

                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The explicit and the finalizer paths both just log out; the disposing flag is not
        /// consulted.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            Logout();
        }

        /// <summary>
        /// Returns true without contacting the server for "." or the current path. A 250 reply
        /// records the new path, 431 and 550 give false, and any other reply throws.
        /// </summary>
        private bool SelectDirectory(string dirName)
        {
            if (dirName.Equals(".") || dirName.Equals(connectionPath)) return true;

            if (Login())
            {
                switch (SendCommand("CWD " + dirName))
                {
                    case 250:
                        connectionPath = dirName;
                        return true;
                    case 431:
                    case 550:
                        return false;
                }

                ThrowIOException();
            }

            return false;
        }

        /// <summary>
        /// Parses the first three characters of the final reply line as the status code; a shorter
        /// or non-numeric line makes it throw.
        /// </summary>
        private int ReadReply()
        {
            connectionReply = ReadLine("");
            return int.Parse(connectionReply.Substring(0, 3));
        }

        /// <summary>
        /// Returns the last line of the next reply, reading from the socket only when no full line
        /// is buffered. Multi-line replies are skipped until a line whose fourth character is a
        /// space: "230-Welcome" continues, "230 Ready" ends. The returned line keeps its CR, and
        /// the parameter is prepended to the buffered text.
        /// </summary>
        private string ReadLine(string result)
        {
            Encoding encoding = Encoding.ASCII;
            char[] delim = { '\n' };

            pendingReply += result;

            do
            {
                while (pendingReply.IndexOf('\n') < 0)
                {
                    int read = connection.Receive(buffer, buffer.Length, SocketFlags.None);
                    // Without this check, a closed control connection would loop forever on empty
                    // reads.
                    if (read == 0) throw new IOException("Connection closed by the server");
                    pendingReply += encoding.GetString(buffer, 0, read);
                }

                // Splitting with a limit of 2 leaves everything after the first LF, later lines
                // included, in pendingReply.
                string[] lines = pendingReply.Split(delim, 2);
                pendingReply = lines[1];
                result = lines[0];
            } while (!result.Substring(3, 1).Equals(" "));

            return result;
        }

        private void SendBinaryModeCommand()
        {
            SendBinaryModeCommand(Info.UseBinary);
        }

        private void SendBinaryModeCommand(bool useBinary)
        {
            if (SendCommand(useBinary ? "TYPE I" : "TYPE A") != 200) ThrowIOException();
        }

        /// <summary>
        /// Each command is one ASCII line ended with CRLF, and its reply is read before returning,
        /// so commands never overlap.
        /// </summary>
        private int SendCommand(string command)
        {
            byte[] cmd = Encoding.ASCII.GetBytes((command + "\r\n").ToCharArray());
            connection.Send(cmd, cmd.Length, SocketFlags.None);
            return ReadReply();
        }

        private Socket GetDataConnection()
        {
            if (SendCommand("PASV") != 227) ThrowIOException();

            int i1 = connectionReply.IndexOf('(');
            int i2 = connectionReply.IndexOf(')');

            string svalues = connectionReply.Substring(i1 + 1, i2 - i1 - 1);

            int len = svalues.Length;
            int parts = 0;
            string sdata = "";
            int[] values = new int[6];

            // Any character other than a digit or comma, spaces included, is rejected. A seventh
            // number overruns values, and that exception becomes the malformed-reply IOException.
            for (int i = 0; i < len && parts <= 6; i++)
            {
                char c = char.Parse(svalues.Substring(i, 1));

                if (char.IsDigit(c))
                    sdata += c;
                else if (c != ',')
                    throw new IOException("Malformed PASV reply: " + connectionReply);

                // A number ends at each comma or at the last character.
                if (c == ',' || i + 1 == len)
                {
                    try
                    {
                        values[parts++] = int.Parse(sdata);
                        sdata = "";
                    }
                    catch (Exception)
                    {
                        throw new IOException("Malformed PASV reply: " + connectionReply);
                    }
                }
            }

            Socket dataStream = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                IPEndPoint dataEP = new IPEndPoint(IPAddress.Parse(String.Concat(values[0], ".", values[1], ".", values[2], ".", values[3])), (values[4] << 8) + values[5]);
                dataStream.Connect(dataEP);
            }
            catch (Exception)
            {
                throw new IOException("Can't connect to remote server");
            }

            return dataStream;
        }

        /// <summary>
        /// Shuts down and releases the control socket, ignoring shutdown errors; connectionPath
        /// stays so Login can return to it.
        /// </summary>
        private void Close()
        {
            if (connection != null)
            {
                try { connection.Shutdown(SocketShutdown.Both); }
                catch (Exception) { }
                connection.Close();
                connection = null;
                pendingReply = "";
            }
        }

        /// <summary>
        /// Uses the reply text after the code and its separator as the message, so "550 No such
        /// file" becomes "No such file".
        /// </summary>
        private void ThrowIOException()
        {
            throw new IOException(connectionReply.Substring(4));
        }

        public override string ToString()
        {
            return Info.ToString();
        }
    }
}
