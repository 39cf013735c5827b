using System;
using System.IO;
using System.Collections.Generic;
using Fenrinix.Core.Utils;
using static Fenrinix.Core.Utils.Resource;

namespace Fenrinix.Core {

    public delegate void          PhotoListEventHandler(PhotoList sender, string[] files);
    public delegate void          PhotoListFallbackEventHandler(PhotoList sender, string location, Photo photo);
    public delegate string        PhotoListFormatEventHandler(string inputLocation, string outputLocation);

    public class PhotoList : IDisposable, System.Collections.IEnumerable, ITrackerClient {
    
        /// <summary>
        /// Default filter for every list that is not given its own. Entries must be lower case and
        /// start with a dot, because they are matched against the lower-cased FileInfo.Extension.
        /// </summary>
        public static readonly List<string> FileExtensions = new List<string>(new string[] { ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" });

        // Static members

        public static int GetImageCount(string location) {
            // Non-recursive count with the default extensions. A bad path or an unreadable folder
            // gives 0 rather than an exception.
            try {
                DirectoryInfo dir = new DirectoryInfo(location);
                return GetFiles(dir, false, PhotoList.FileExtensions, null);
            } catch(Exception) {
            }
            return 0;
        }

        protected static int GetFiles(DirectoryInfo di, List<string> pattern, List<FileInfo> result) {
            return GetFiles(di, false, pattern, result);
        }

        /// <summary>
        /// Hidden files are skipped. Any exception, such as an unreadable folder, stops the walk
        /// and returns the count reached so far. A null pattern accepts every extension, and a null
        /// result only counts.
        /// </summary>
        protected static int GetFiles(DirectoryInfo di, bool recursive, List<string> pattern, List<FileInfo> result) {
            int count = 0;
            try {
                foreach(FileInfo fi in di.GetFiles()) {
                    if((fi.Attributes & FileAttributes.Hidden) == 0) {
                        if(pattern == null || pattern.Contains(fi.Extension.ToLower())) {
                            if(result != null) {
                                result.Add(fi);
                            }
                            count++;
                        }
                    }
                }
                if(recursive) {
                    foreach(DirectoryInfo subDi in di.GetDirectories()) {
                        GetFiles(subDi, recursive, pattern, result);
                    }
                }
            } catch(Exception) {
            }
            return count;
        }

        // End static members

        protected bool recursive;
        protected bool trackChanges;
        protected string[] locations;
        protected List<string> files;
        protected Dictionary<string, Photo> data;
        protected List<string> extensions;

        #region Constructors

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="location">The directory whose images make up the list.</param>
        public PhotoList(string location)
            : this(location, false, true) {
        }        

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="locations">The directories whose images make up the list.</param>
        public PhotoList(string[] locations)
            : this(locations, false, true) {
        }

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="trackChanges">Determines if the file data should be refreshed when a Tracker event occur.
        /// The directory changes are also tracked.</param>
        public PhotoList(string location, bool recursive, bool trackChanges)
            : this(location, recursive, trackChanges, PhotoList.FileExtensions) {
        }

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="trackChanges">Determines if the file data should be refreshed when a Tracker event occur.
        /// The directory changes are also tracked.</param>
        public PhotoList(string[] locations, bool recursive, bool trackChanges)
            : this(locations, recursive, trackChanges, PhotoList.FileExtensions) {
        }

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="trackChanges">Determines if the file data should be refreshed when a Tracker event occur.
        /// The directory changes are also tracked.</param>
        /// <param name="extensions">Specifies what image file types are to be recognized by the list.</param>
        public PhotoList(string location, bool recursive, bool trackChanges, List<string> extensions)
            : this(new string[] { location }, recursive, trackChanges, extensions) {
        }

        /// <summary>
        /// Crates a new photo list.
        /// </summary>
        /// <param name="trackChanges">Determines if the file data should be refreshed when a Tracker event occur.
        /// The directory changes are also tracked.</param>
        /// <param name="extensions">Specifies what image file types are to be recognized by the list.</param>
        public PhotoList(string[] locations, bool recursive, bool trackChanges, List<string> extensions) {
            // Only the top level of a location is registered with the Tracker, so changes in
            // subfolders would go unseen.
            if(recursive) {
                if(trackChanges) {
                    // Recursive tracking is not supported.
                    throw new NotImplementedException("Unimplemented feature");
                }
            }
            if(locations == null || locations.Length == 0 || locations[0] == null) {
                if(trackChanges) {
                    // No use trying to track something that doesn't exist.
                    throw new ArgumentNullException("locations");
                }
            }
            // A null files list means the folders have not been scanned yet. The first access to
            // Files or an indexer scans them.
            this.files = null;
            this.locations = locations;
            this.data = new Dictionary<string, Photo>();
            this.extensions = extensions;
            this.recursive = recursive;
            this.trackChanges = trackChanges;
            // Each location is registered with the shared Tracker. Dispose must remove the same
            // locations, or the Tracker keeps calling this list.
            if(this.trackChanges) {
                foreach(string location in this.locations) {
                    Tracker.Default.Add(this, location);
                }
            }
        }

        ~PhotoList() {
            this.Dispose(false);
        }

        #endregion Constructors
        
        #region Events

        private PhotoListEventHandler changedHandler;

        /// <summary>
        /// Raised when the files of this list have changed.
        /// </summary>
        public event PhotoListEventHandler Changed {
            // Synchronized accessors lock on this instance, so subscribers can be added from
            // several threads.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { changedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { changedHandler -= value; }
        }

        /// <summary>
        /// Maps a full path to the key used in files and data. The first scan, Refresh and
        /// Reformat pass the same path as both arguments. It must give the same result for the
        /// same path, or refreshed photos are not matched to their existing entries.
        /// </summary>
        public PhotoListFormatEventHandler Format;
        public PhotoListFallbackEventHandler Fallback;

        #endregion Events

        #region Methods

        // Properties

        /// <summary>
        /// Gets the number of photos in this list.
        /// </summary>
        public int Count {
            get { return this.Files.Count; }
        }

        /// <summary>
        /// Gets the first specified location of this list.
        /// </summary>
        public string Location {
            get { return this.locations[0]; }
        }

        /// <summary>
        /// Gets the specified locations of this list.
        /// </summary>
        public string[] Locations {
            get { return this.locations; }
        }

        /// <summary>
        /// Gets the specified files (e.g. images) of this list.
        /// </summary>
        public List<string> Files {
            get {
                if(this.files == null) {
                    this.GetFiles();
                }
                return this.files; 
            }
        }

        /// <summary>
        /// Determines if any the list's files ends with the specified <param ref="location"/>.
        /// </summary>
        /// <param name="location">The directory or file name to check for similarity.</param>
        /// <returns>true if any file in the list ends with the specified <param ref="location"/>; otherwise, false.</returns>
        public bool Similar(string location) {
            foreach(string file in this.Files) {
                if(file.EndsWith(location)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines the first index of a specified <param ref="location"/> within the entire list of files.
        /// </summary>
        /// <param name="location">The location to locate.</param>
        /// <returns>The index of the first occurrence of <param ref="location"/> within the entire list, if found; otherwise, -1.</returns>
        public int IndexOf(string location) {
            List<string> files = this.Files; // Latent evaluation.
            for(int i = 0; i < files.Count; i++) {
                if(files[i].Equals(location)) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the Photo instance that represents the file at the given position <param ref="index"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the file at the given position.</param>
        /// <returns>A reference to the <see cref="Photo"/> instance if <param ref="index"/> is valid; otherwise, null.</returns>
        public Photo this[int index] {
            get {
                List<string> files = this.Files;
                if(index < 0 || index >= files.Count) {
                    return null;
                }
                // An index outside the list returns null instead of throwing.
                return this[files[index]];
            }
        }

        /// <summary>
        /// Gets the Photo instance that represents the specified <param ref="file"/>.
        /// </summary>
        /// <param name="file">The file reference.</param>
        /// <returns>A reference to the <see cref="Photo"/> instance if <param ref="file"/> is valid; otherwise, null.</returns>
        public Photo this[string file] {
            get {
                if(this.files == null) {
                    this.GetFiles();
                }
                Photo photo;
                if(this.data.TryGetValue(file, out photo)) {
                    // An invalid photo is handed to Fallback first and is still returned. An
                    // unknown key returns null, so look photos up with the same string that Files
                    // holds.
                    if(photo.State == PhotoState.Invalid) {
                        this.OnFallback(file, photo);
                    }
                    return photo;
                }
                return null;
            }
        }

        public void Add(List<string> files) {
            List<string> thisFiles = this.Files;
            List<string> tmpFiles = null;
            foreach(string file in files) {
                if(!thisFiles.Contains(file)) {
                    if(tmpFiles == null) {
                        tmpFiles = new List<string>();
                    }
                    tmpFiles.Add(file);
                }
            }
            if(tmpFiles != null) {
                this.AddFiles(tmpFiles);
                // Plain string order over full paths, not the file-name order of Sort().
                this.Files.Sort();
            }
        }

        public void Clear() {
            this.Clear(null, false);
        }

        /// <summary>
        /// Releases resources associate with a any or all photos in this photo list.
        /// </summary>
        /// <param name="files">The files whose photos are to be released, or null to release them all.</param>
        public void Clear(List<string> files) {
            this.Clear(files, true);
        }

        /// <summary>
        /// Releases resources associate with a any or all photos in this photo list.
        /// </summary>
        /// <param name="files">The files whose photos are to be released, or null to release them all.</param>
        /// <param name="exclusive">Determines if only the provided files photos are to be released.</param>
        public void Clear(List<string> files, bool exclusive) {
            if(files != null && this.files != null) {
                List<string> disposeFiles = null;
                foreach(KeyValuePair<string, Photo> kv in this.data) {
                    // With exclusive set, the listed keys are released. Without it, every key not
                    // in the list is released.
                    if(files.Contains(kv.Key) == exclusive) {
                        if(disposeFiles == null) {
                            disposeFiles = new List<string>();
                        }
                        disposeFiles.Add(kv.Key);
                        // Call this first; it is cleared, and disposed independently of the collection data.                
                        kv.Value.Dispose();
                    }
                }
                // Keys are collected first and removed after the loop, because removing from data
                // while enumerating it would throw.
                if(disposeFiles != null) {
                    this.ClearFiles(disposeFiles);
                    Files.Sort();
                }
            } else {
                // Reached when no files are passed or the list was never scanned. Everything is
                // reset and the next access rescans the folders.
                this.files = null;
                this.data.Clear();
            }
        }

        /// <summary>
        /// Aborts loading of any photos in this photo list.
        /// </summary>
        public virtual void Abort() {
            foreach(KeyValuePair<string, Photo> kv in this.data) {
                kv.Value.Abort();
            }
        }

        /// <summary>
        /// Releases resources associate with any photos in this photo list.
        /// </summary>
        /// <remarks>
        /// Implementation of IDisposable.
        /// </remarks>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Aproximation of the size of all loaded items in this list
        /// </summary>
        public long GetListSize() {
            long size = 0;
            long byteLength;
            FileInfo fi;
            // Uses the photo's own Length when positive, otherwise the file size on disk. For
            // example, photos with Length 2000 and 0, the second backed by a 5000-byte file, give
            // 7000. A file that cannot be read is logged and adds nothing.
            foreach(KeyValuePair<string, Photo> kv in this.data) {
                byteLength = kv.Value.Length;
                if(byteLength > 0) {
                    size += byteLength;
                    continue;
                }
                try {
                    fi = new FileInfo(kv.Value.Location);
                    size += fi.Length;
                } catch(Exception e) {
                    Log.Error(e);
                }
            }
            return size;
        }

        public override string ToString() {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach(KeyValuePair<string, Photo> kv in this.data) {
                builder.AppendFormat("{0}\n", kv.Value);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Acts upon the Format delegate to format or reformat the photo list.
        /// </summary>
        public void Reformat() {
            // There are no problems if the ordering isn't the same. However, if the names change so that a comparator gives
            // different results, the ordering of the list needs to be changed.
            if(files != null && Format != null) {
                for(int i = 0; i < files.Count; i++) {
                    string location = files[i];
                    string hash = Format(location, location);
                    // The Photo is moved to the new key so that lookups by the renamed entry still
                    // find it. The order is not re-sorted here.
                    if(!location.Equals(hash)) {
                        files[i] = hash;
                        Photo photo;
                        if(data.TryGetValue(location, out photo)) {
                            data.Remove(location);
                            data[hash] = photo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the photo list independently of the underlying OS.
        /// </summary>
        public void Sort() {
            // Compares file names only, so the same name in two folders compares equal. List.Sort
            // is unstable, so those entries may come out in either order.
            Files.Sort(new Comparer());
        }

        #region File Tracking                

        /// <summary>
        /// Refreshes all the photos in this list.
        /// </summary>
        public void Refresh() {
            // The Tracker and location arguments are not read, so null is passed for both.
            this.OnResourceTrackerChanged(null, null);
        }

        /// <summary>
        /// Refreshes a specific file in this list.
        /// </summary>
        /// <param name="file">The reference to the file to be refreshed.</param>
        public void Refresh(string file) {
            // Raises Changed for this one file without rescanning the folder.
            this.OnChanged(new string[] { file });
        }

        /// <summary>
        /// Updates the photo file list (be careful!)
        /// </summary>
        public void OnResourceTrackerChanged(Tracker fileWatcher, string[] locations) {
            // An unscanned list is left alone, since its first access will scan current contents
            // anyway.
            if(this.files != null) {
                bool changed = false;
                // Existing Photo objects are carried over by key so that loaded data survives.
                // Whatever remains in oldData after every location was deleted from disk.
                Dictionary<string, Photo> oldData = this.data;
                int oldCount = this.files.Count;
                this.data = new Dictionary<string, Photo>();
                this.files.Clear();
                foreach(string _location in this.locations) {
                    DirectoryInfo di = null;
                    try {
                        di = new DirectoryInfo(_location);
                    } catch(Exception e) {
                        Log.Error(e);
                    }
                    if(di != null) {

                        List<FileInfo> fileInfoList = new List<FileInfo>();

                        GetFiles(di, this.recursive, this.extensions, fileInfoList);
                        foreach(FileInfo fi in fileInfoList) {
                            string location = this.OnFormat(fi.FullName, fi.FullName);
                            this.files.Add(location);
                            Photo photo;
                            if(oldData.TryGetValue(location, out photo)) {
                                // Invalidate compares the photo with the current FileInfo and
                                // returns true when it has changed.
                                if(photo.Invalidate(fi)) {
                                    changed = true;
                                }
                                this.data[location] = photo;
                                oldData.Remove(location);
                            } else {
                                this.data[location] = new Photo(fi);
                                changed = true;
                            }
                        }
                    } else {
                        this.files = null;
                        changed = true;
                    }
                } // foreach
                // A different file count is enough to report a change. Otherwise individual
                // additions, removals or Invalidate results decide.
                if(this.files != null && this.files.Count != oldCount) {
                    changed = true;
                }
                if(oldData.Count > 0) {
                    changed = true;
                }
                if(changed) {
                    // Null means the whole list may have changed, as opposed to the single file
                    // passed by Refresh(string).
                    this.OnChanged(null);
                }
            } // if this.files != null (if files are in use)
        }

        #endregion File Tracking  

        #region Event Raisers

        /// <summary>
        /// Raises the Changed event.
        /// </summary>                    
        protected void OnChanged(string[] files) {
            if(this.changedHandler != null) {
                this.changedHandler(this, files);
            }
        }

        protected void OnFallback(string location, Photo photo) {
            if(this.Fallback != null) {
                this.Fallback(this, location, photo);
            }
        }

        protected string OnFormat(string inLocation, string outLocation) {
            if(this.Format != null) {
                return this.Format(inLocation, outLocation);
            }
            return outLocation;
        }

        #endregion Event Raisers

        #region Private Methods        

        /// <summary>
        /// The list is unregistered from the Tracker before teardown, so no change callback
        /// rebuilds files or data while they are being cleared. A finalized list is no longer
        /// held by the Tracker, whose watchers may be finalized already.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(disposing && this.trackChanges) {
                foreach(string location in locations) {
                    Tracker.Default.Remove(this, location);
                }
            }
            this.Abort();
            this.files = null;
            this.data.Clear();
        }

        protected virtual void AddFiles(List<string> files) {
            throw new NotImplementedException();
        }

        protected virtual void ClearFiles(List<string> files) {
            foreach(string file in files) {
                data.Remove(file);
                this.files.Remove(file);
            }
        }

        protected virtual void GetFiles() {
            if(this.files == null) {
                foreach(string _location in this.locations) {
                    DirectoryInfo di = null;
                    try {
                        di = new DirectoryInfo(_location);
                    } catch(Exception) {
                    }
                    if(di != null) { 
                        List<FileInfo> fileInfoList = new List<FileInfo>();
                        GetFiles(di, this.recursive, this.extensions, fileInfoList);
                        // The list is created at the first location that resolves, so files from
                        // later locations are appended to it.
                        if(this.files == null) {
                            this.files = new List<string>(fileInfoList.Count);
                        }
                        for(int i = 0; i < fileInfoList.Count; i++) {
                            FileInfo fi = fileInfoList[i];
                            string location = this.OnFormat(fi.FullName, fi.FullName);
                            this.files.Add(location);
                            this.data[location] = new Photo(fi);
                        }
                    } else if(this.files == null) {
                        this.files = new List<string>();
                    }
                }
            }
        }

        protected class Comparer : IComparer<string> {

            public Comparer() {
            }

            public int Compare(string v1, string v2) {
                if(!string.Equals(v1, v2)) {
                    // Compare only file names, not the full path.
                    v1 = Path.GetFileName(v1);
                    v2 = Path.GetFileName(v2);
                    // Culture-sensitive comparison of the bare file names.
                    return v1.CompareTo(v2);
                }
                return 0;
            }
        }

        #endregion Private Methods

        #region Collection methods

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {            
            if(files == null) {
                this.GetFiles();
            }
            // Yields Photo objects in dictionary order, not in the order of Files.
            return this.data.Values.GetEnumerator();
        }

        #endregion Collection methods

        #endregion Methods

    } // class

}
