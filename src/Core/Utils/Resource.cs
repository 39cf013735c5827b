/*
 * Reads and writes XML through caller-supplied handlers, against files on disk or byte arrays
 * stored in the assembly's embedded resources, and creates or deletes randomly named scratch
 * directories and files under the temp path. A Resource instance records a file's location,
 * original location, size, last write time, checksum and dimensions, and round-trips through a
 * single "resource" element via ToXml and Parse. The nested Tracker watches directories with
 * FileSystemWatcher instances, collects changed locations in a deduplicated queue, and a
 * background thread drains that queue once per second. The thread groups the locations by
 * registered client and delivers them through Document.SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Threading;

namespace Fenrinix.Core.Utils
{
    public class Resource
    {
        /// <summary>
        /// Prefix marking a location as a key into the embedded "Fenrinix.Resources.Bin" resource
        /// set rather than a file path; FromFile strips it and IsResolved tests for it.
        /// </summary>
        public const String Alias = "@";
        public String Location;                     // The location of the resource
        public String Original;                     // The original location
        public Int64  Timestamp;                    // The time at which the resource was last modified
        public Int64  Length;                       // The length of the resource in bytes
        public String CheckSum;                 // A check sum (to detect modifications)
        /// <summary>
        /// Width and Height are stored and serialized as given; the file-based constructor and
        /// Invalid both set them to 0.
        /// </summary>
        public Int32  Width;
        public Int32  Height;

        /// <summary>
        /// Reads the stream node by node and hands the reader to the handler after every Read; the
        /// first non-null value the handler returns ends the scan and is returned, so the handler
        /// decides which node it consumes. Returns null if no node satisfies it or if reading
        /// throws, in which case the exception is logged as a warning.
        /// </summary>
        public static Object FromFile(ResourceParseHandler handler, Stream stream)
        {
            Object result = null;
            try
            {
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    // With no resolver, external DTDs and entities referenced by the document are
                    // not fetched.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if ((result = handler.Invoke(reader)) != null)
                            break;
                    }
                }
            }
            catch (Exception e)
            { Log.Warning(e); }

            return result;
        }

        public static Object FromFile(ResourceParseHandler handler, String location)
        {
            Object result = null;
            if (!String.IsNullOrEmpty(location))
            {
                try
                {
                    // For example "@settings" looks up the embedded object "settings"; if it is
                    // missing or not a byte array, the as-cast gives null, the MemoryStream
                    // constructor throws, and the catch below logs it and returns null.
                    if (location.StartsWith(Alias))
                    {
                        ResourceManager resources = new ResourceManager("Fenrinix.Resources.Bin", Assembly.GetExecutingAssembly());
                        using (Stream stream = new MemoryStream(resources.GetObject(location.Substring(1)) as byte[]))
                        {
                            result = FromFile(handler, stream);
                        }
                        // Releases the resource sets loaded by this fresh ResourceManager, since
                        // one is created per call.
                        resources.ReleaseAllResources();
                    }
                    else
                    {
                        // FileShare.None means other openers of the same file are refused while it
                        // is being parsed.
                        using (FileStream stream = new FileStream(location, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            result = FromFile(handler, stream);
                        }
                    }
                }
                catch (Exception)
                { Log.Info("File at '{0}' could not be read", location); }
            }
            return result;
        }

        /// <summary>
        /// Creates any missing parent directory, then lets the handler write the whole document as
        /// UTF-8 into the file, overwriting an existing one. Returns true only when the handler
        /// finished without throwing; any failure is logged and yields false.
        /// </summary>
        public static Boolean ToFile(ResourceWriteHandler handler, String location)
        {
            Boolean result = false;
            if (!String.IsNullOrEmpty(location))
            {
                try
                {
                    String directory = Path.GetDirectoryName(location);
                    if (!String.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    using (XmlWriter writer = new XmlTextWriter(location, Encoding.UTF8))
                    {
                        handler.Invoke(writer);
                        result = true;
                    }
                }
                catch (Exception e)
                { Log.Warning(e); }
            }
            return result;
        }

        /// <summary>
        /// Runs the handler against an XmlTextWriter over an in-memory StringWriter and returns
        /// whatever text the StringWriter holds afterwards.
        /// </summary>
        public static String ToString(ResourceWriteHandler handler)
        {
            StringWriter stream = new StringWriter();
            handler.Invoke(new XmlTextWriter(stream));
            return stream.ToString();
        }

        /// <summary>
        /// Keeps generating 20-letter names under the temp path's "Fenrinix" folder until one does
        /// not yet exist, creates it and returns the path with a trailing separator.
        /// DeleteDirectory() removes that whole parent folder.
        /// </summary>
        public static String CreateDirectory()
        {
            String directory = Path.GetTempPath() + "Fenrinix" + Path.DirectorySeparatorChar;
            Char[] chars = new Char[20];
            String location = null;
            Int32 lowercaseA = 97;
            Int32 lowercaseZ = 122;
            while (location == null)
            {
                for (Int32 i = 0; i < chars.Length; i++)
                {
                    // Random.Next excludes its upper bound, so each character falls between 'a'
                    // and 'y'.
                    chars[i] = (Char) Document.Random.Next(lowercaseA, lowercaseZ);
                }
                location = directory + new String(chars) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(location))
                {
                    Directory.CreateDirectory(location);
                    return location;
                }
                location = null;
            }
            return null;
        }

        public static String CreateFile(String directory, String extension)
        {
            return CreateFile(directory, extension, Alias);
        }

        /// <summary>
        /// Builds the name by plain concatenation, so directory must already end with a separator:
        /// directory "C:\tmp\", alias "@" and extension ".xml" give "C:\tmp\@" plus 20 letters plus
        /// ".xml". The loop retries on a name clash.
        /// </summary>
        public static String CreateFile(String directory, String extension, String alias)
        {
            Char[] chars = new Char[20];
            String location = null;

            Int32 lowercaseA = 97;
            Int32 lowercaseZ = 122;

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            while (location == null)
            {
                for (Int32 i = 0; i < chars.Length; i++)
                {
                    chars[i] = (Char) Document.Random.Next(lowercaseA, lowercaseZ);
                }
                location = directory + alias + new String(chars) + extension;
                if (!File.Exists(location))
                {
                    // Creating and closing an empty file reserves the chosen name on disk before
                    // the path is returned.
                    File.Create(location, 1).Close();
                    return location;
                }
                location = null;
            }
            return null;
        }

        public static void DeleteDirectory()
        {
            DeleteDirectory(Path.GetTempPath() + "Fenrinix");
        }

        /// <summary>
        /// Deletes the directory and everything beneath it; a missing directory is a no-op and
        /// failures are logged instead of thrown.
        /// </summary>
        public static void DeleteDirectory(String directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public static Boolean IsResolved(String location)
        {
            return ((location == null) || (location.StartsWith(Alias)));
        }

        /// <summary>
        /// Acts only when the reader sits on a "resource" start element; otherwise returns null
        /// without moving the reader.
        /// </summary>
        public static Resource Parse(XmlReader reader)
        {
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("resource")))
            {
                try
                {
                    // The numeric attributes are required: a missing one passes null to Parse,
                    // which throws, and the catch below turns that into a null result. Original
                    // and checkSum may be absent and stay null.
                    Int64 timestamp   = Int64.Parse(reader.GetAttribute("timestamp"));
                    Int64 length      = Int64.Parse(reader.GetAttribute("length"));
                    String location   = reader.GetAttribute("location");
                    String original   = reader.GetAttribute("original");
                    String checkSum   = reader.GetAttribute("checkSum");
                    Int32 width       = Int32.Parse(reader.GetAttribute("width"));
                    Int32 height      = Int32.Parse(reader.GetAttribute("height"));

                    // Advances to the matching end tag so the caller's next Read lands after this
                    // element, skipping any content inside it.
                    if (!reader.IsEmptyElement)
                    {
                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name.Equals("resource")))
                                break;
                        }
                    }

                    return new Resource(location, original, length, timestamp, checkSum, width, height);
                }
                catch (Exception e)
                { Log.Warning(e); }
            }
            return null;
        }

        /// <summary>
        /// Length -1 is the marker that Valid tests; the timestamp is DateTime.MinValue, whose tick
        /// count is 0, and the checksum is the string "0".
        /// </summary>
        public static Resource Invalid(String location)
        {
            return new Resource(location, location, -1, DateTime.MinValue.Ticks, "0", 0, 0);
        }

        /// <summary>
        /// Describes an existing file as it is now: reading FileInfo.Length throws if the file does
        /// not exist, so callers must pass a real file path, never an aliased location.
        /// </summary>
        public Resource(String location)
        {
            FileInfo info = new FileInfo(location);
            this.Location   = location;
            this.Original   = location;
            this.Length     = info.Length;
            this.Timestamp  = info.LastWriteTimeUtc.Ticks;
            this.CheckSum   = Checksum.Crc32.Compute(info, Checksum.Crc32.DefaultLimit);
            this.Width      = 0;
            this.Height     = 0;
        }

        public Resource(String location, String original, Int64 length, Int64 timestamp, String checkSum, Int32 width, Int32 height)
        {
            this.Location   = location;
            this.Original   = original;
            this.Length     = length;
            this.Timestamp  = timestamp;
            this.CheckSum   = checkSum;
            this.Width      = width;
            this.Height     = height;
        }

        public Boolean Valid
        {
            get { return (Length != -1); }
        }

        /// <summary>
        /// Writes the same attribute names that Parse reads, so a written element parses back into
        /// an equal record. Original is omitted when null and then reads back as null.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("resource");
            writer.WriteAttributeString("location", this.Location);
            if (this.Original != null)
                writer.WriteAttributeString("original", this.Original);
            writer.WriteAttributeString("timestamp", this.Timestamp.ToString());
            writer.WriteAttributeString("length", this.Length.ToString());
            writer.WriteAttributeString("checkSum", this.CheckSum);
            writer.WriteAttributeString("width", this.Width.ToString());
            writer.WriteAttributeString("height", this.Height.ToString());
            writer.WriteEndElement();
        }

        public override String ToString()
        {
            return String.Format("( location = '{0}' timestamp = '{1}' length = '{2}' checksum = '{3}' )", this.Location, this.Timestamp, this.Length, (this.CheckSum != null ? this.CheckSum : "null"));
        }

        #region class Tracker
        public class Tracker : IDisposable
        {
            /// <summary>
            /// Shared instance whose construction starts a polling thread as soon as the type is
            /// first used.
            /// </summary>
            public static Tracker Default = new Tracker();

            private delegate void ChangedHandler(Dictionary<ITrackerClient, List<String>> items);

            /// <summary>
            /// Keyed by the watched directory path; each entry pairs one watcher with the clients
            /// interested in that directory.
            /// </summary>
            private Dictionary<String, KeyValuePair<FileSystemWatcher, List<ITrackerClient>>> data;
            /// <summary>
            /// Locations reported by watcher events, each at most once, waiting for the next Run
            /// pass; guarded by its own lock.
            /// </summary>
            private List<String> queue;
            /// <summary>
            /// Set by Dispose to end the Run loop; the thread notices it only after its current
            /// sleep, so one more pass may still happen.
            /// </summary>
            private Boolean abort;

            public Tracker()
            {
                Thread thread    = new Thread(Run);
                this.data        = new Dictionary<String, KeyValuePair<FileSystemWatcher, List<ITrackerClient>>>();
                this.queue       = new List<String>();
                this.abort       = false;

                // As a background thread it does not keep the process alive when foreground
                // threads finish.
                thread.IsBackground = true;
                thread.Start();
            }

            /// <summary>
            /// Stops event raising on every watcher and forgets all registrations before signalling
            /// the thread to stop, so late events find nothing to map to clients.
            /// </summary>
            public void Dispose()
            {
                lock (this.data)
                {
                    foreach (KeyValuePair<String, KeyValuePair<FileSystemWatcher, List<ITrackerClient>>> kvp in this.data)
                    {
                        kvp.Value.Key.EnableRaisingEvents = false;
                    }
                    this.data.Clear();
                }
                this.abort = true;
            }

            /// <summary>
            /// Registers a client for a directory, creating one watcher per distinct location on
            /// first use. The FileSystemWatcher constructor throws for a path that is not an
            /// existing directory; that exception is swallowed, so the client is then silently not
            /// registered.
            /// </summary>
            public void Add(ITrackerClient client, String location)
            {
                if (!String.IsNullOrEmpty(location))
                {
                    KeyValuePair<FileSystemWatcher, List<ITrackerClient>> kvp;

                    lock (this.data)
                    {
                        try
                        {
                            if (!this.data.TryGetValue(location, out kvp))
                            {
                                kvp = new KeyValuePair<FileSystemWatcher, List<ITrackerClient>>(new FileSystemWatcher(location), new List<ITrackerClient>());
                                // Only file name and last write changes are reported, and only for
                                // direct children of the directory.
                                kvp.Key.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite);
                                kvp.Key.IncludeSubdirectories = false;
                                kvp.Key.Changed += OnFileSystemWatcherChanged;
                                kvp.Key.Created += OnFileSystemWatcherChanged;
                                kvp.Key.Deleted += OnFileSystemWatcherChanged;
                                kvp.Key.Error   += OnFileSystemWatcherError;
                                kvp.Key.Renamed += OnFileSystemWatcherRenamed;

                                this.data[location] = kvp;
                            }
                            // A client already registered for this location is not added twice, so
                            // it gets one callback per batch.
                            if (!kvp.Value.Contains(client))
                            {
                                kvp.Value.Add(client);
                                kvp.Key.EnableRaisingEvents = true;
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
            }

            /// <summary>
            /// Unregisters a client from one location; when its last client leaves, the watcher is
            /// stopped, detached from the handlers and its entry dropped.
            /// </summary>
            public void Remove(ITrackerClient client, String location)
            {
                if (!String.IsNullOrEmpty(location))
                {
                    KeyValuePair<FileSystemWatcher, List<ITrackerClient>> kvp;
                    lock (this.data)
                    {
                        if (this.data.TryGetValue(location, out kvp))
                        {
                            if (kvp.Value.Contains(client))
                            {
                                kvp.Value.Remove(client);
                                if (kvp.Value.Count == 0)
                                {
                                    kvp.Key.EnableRaisingEvents = false;
                                    kvp.Key.Changed -= this.OnFileSystemWatcherChanged;
                                    kvp.Key.Created -= this.OnFileSystemWatcherChanged;
                                    kvp.Key.Deleted -= this.OnFileSystemWatcherChanged;
                                    kvp.Key.Error   -= this.OnFileSystemWatcherError;
                                    kvp.Key.Renamed -= this.OnFileSystemWatcherRenamed;
                                    this.data.Remove(location);
                                }
                            }
                        }
                    }
                }
            }

            public void Remove(ITrackerClient client)
            {
                List<String> locations;
                lock (this.data)
                {
                    // Iterates over a copy of the keys because Remove(client, location) may delete
                    // entries; the nested lock on the same object is allowed since Monitor locks
                    // are re-entrant.
                    locations = new List<String>(this.data.Keys);
                    foreach (String location in locations)
                    {
                        this.Remove(client, location);
                    }
                }
            }

            /// <summary>
            /// Queues the watcher's own Path, the directory it was created with, rather than the
            /// changed file, because Run looks locations up by that directory key.
            /// </summary>
            protected void OnFileSystemWatcherChanged(Object sender, FileSystemEventArgs e)
            {
                FileSystemWatcher sw = sender as FileSystemWatcher;
                if (sw != null)
                    this.AddToQueue(sw.Path);
            }

            /// <summary>
            /// After a watcher error changes may have been missed, so every tracked location is
            /// queued. The keys are copied under the data lock and queued only after it is
            /// released, keeping the lock order of Run, which takes the queue lock before the data
            /// lock.
            /// </summary>
            protected void OnFileSystemWatcherError(Object sender, ErrorEventArgs e)
            {
                List<String> locations;
                lock (this.data)
                {
                    locations = new List<String>(this.data.Keys);
                }
                foreach (String location in locations)
                {
                    this.AddToQueue(location);
                }
            }

            /// <summary>
            /// Renaming "C:\img\a.png" to "C:\img\b.png" queues "C:\img\b.png", "C:\img" and
            /// "C:\img\a.png"; the second "C:\img" is deduplicated. Run keeps only entries that
            /// match a tracked key, here "C:\img".
            /// </summary>
            protected void OnFileSystemWatcherRenamed(Object sender, RenamedEventArgs e)
            {
                this.AddToQueue(e.FullPath);
                this.AddToQueue(Path.GetDirectoryName(e.FullPath));
                this.AddToQueue(e.OldFullPath);
                this.AddToQueue(Path.GetDirectoryName(e.OldFullPath));
            }

            private void AddToQueue(String location)
            {
                lock (this.queue)
                {
                    if (!this.queue.Contains(location))
                    { this.queue.Add(location); }
                }
            }

            /// <summary>
            /// Once per second turns the queued locations into a client-to-locations map under both
            /// locks, clears the queue, and then dispatches outside the locks. Events arriving
            /// within the same second are batched, so many writes in one directory yield one
            /// callback listing it.
            /// </summary>
            private void Run()
            {
                while (!this.abort)
                {
                    Dictionary<ITrackerClient, List<String>> items = null;
                    lock (this.queue)
                    {
                        if (this.queue.Count > 0)
                        {
                            items = new Dictionary<ITrackerClient, List<String>>();
                            lock (this.data)
                            {
                                KeyValuePair<FileSystemWatcher, List<ITrackerClient>> kvp;
                                List<String> list;
                                foreach (String location in this.queue)
                                {
                                    // Locations no longer tracked, such as file paths from renames
                                    // or directories removed since queuing, are dropped here.
                                    if (this.data.TryGetValue(location, out kvp))
                                    {
                                        foreach (ITrackerClient client in kvp.Value)
                                        {
                                            if (!items.TryGetValue(client, out list))
                                            {
                                                list = new List<String>();
                                                items[client] = list;
                                            }
                                            list.Add(location);
                                        }
                                    }
                                }
                            }
                            this.queue.Clear();
                        }
                    }
                    if (items != null && items.Count > 0)
                    {
                        // With no synchronization context the batch is discarded, since the queue
                        // has already been cleared.
                        IDocumentSynchronizationContext context = Document.SynchronizationContext;
                        if (context != null)
                        {
                            try
                            {
                                // When the context reports another thread, delivery is posted
                                // asynchronously to it; otherwise clients are called directly on
                                // this polling thread.
                                if (context.InvokeRequired)
                                    context.BeginInvoke(new ChangedHandler(OnChanged), new Object[] { items });
                                else
                                    OnChanged(items);
                            }
                            catch (Exception e)
                            {
                               Log.Error(e);
                            }
                        }
                    }
                    Thread.Sleep(1000);
                }
            }

            /// <summary>
            /// One line per watched location listing the hash codes of its clients, for
            /// diagnostics.
            /// </summary>
            public override String ToString()
            {
                StringBuilder builder = new StringBuilder();
                lock (this.data)
                {
                    foreach (KeyValuePair<String, KeyValuePair<FileSystemWatcher, List<ITrackerClient>>> kvp in this.data)
                    {
                        builder.AppendFormat("\"{0}\" = ( ", kvp.Key);
                        KeyValuePair<FileSystemWatcher, List<ITrackerClient>> item = kvp.Value;
                        foreach (ITrackerClient client in item.Value)
                        {
                            builder.AppendFormat("{0} ", client.GetHashCode());
                        }
                        builder.AppendFormat(")\n");
                    }
                }
                return builder.ToString();
            }

            /// <summary>
            /// Each client is called separately so an exception from one is logged and the
            /// remaining clients are still notified.
            /// </summary>
            private void OnChanged(Dictionary<ITrackerClient, List<String>> items)
            {
                foreach (KeyValuePair<ITrackerClient, List<String>> kvp in items)
                {
                    try
                    {
                        kvp.Key.OnResourceTrackerChanged(this, kvp.Value.ToArray());
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }
            
        }
        #endregion

        #region interface ITrackerClient
        /// <summary>
        /// Implemented by anything registered with Tracker.Add; it receives the tracker and the
        /// watched directory locations that changed since the last batch.
        /// </summary>
        public interface ITrackerClient
        {
            void OnResourceTrackerChanged(Tracker fileWatcher, String[] locations);
        }
        #endregion
    }
}
