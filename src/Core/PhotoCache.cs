/*
 * Keeps copies of photos in a cache directory, which is by default a temporary one deleted on
 * Dispose. Resolve reserves a file in the first cache directory, queues a FileCopyTask on the
 * default TaskScheduler and returns the new file name at once. When the copy finishes, the task's
 * Complete calls OnResourceManagerChanged, which records the photo, or an Invalid placeholder, in
 * files and data and raises OnChanged. Names starting with "@" count as already cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
    public class PhotoCache: PhotoList
    {
        /// <summary>
        /// When true, Dispose deletes every directory in locations.
        /// </summary>
        public readonly bool IsTemporary;
        
        public PhotoCache(): this(Resource.CreateDirectory(), true)
        {
        }
        
        /// <summary>
        /// Rewrites each entry of data in place to its cache name and returns one Resource per
        /// entry through resources. An entry whose Resource cannot be built is logged and left as
        /// it is, so resources may be shorter than data.
        /// </summary>
        public PhotoCache(List<string> data, out List<Resource> resources): this(Resource.CreateDirectory(), true)
        {
            resources= new List<Resource>();
            
            if(data!= null)
            {
                for(int a= 0; a< data.Count; a++)
                {
                    string location= data[a];
                    
                    try
                    {
                        Resource resource= new Resource(location);
            
                        resources.Add(resource);
                        
                        location= Resolve(location);
                        
                        resource.Location= location;
                        data[a]= location;
                    }
                    catch(Exception err)
                    {
                        Log.Error(err);
                    }
                }
            }
        }
        
        /// <summary>
        /// files starts empty and fills as queued copies complete.
        /// </summary>
        public PhotoCache(string location, bool temporary): base(location, false, false, null)
        {
            files= new List<string>();

            IsTemporary= temporary;
        }
        
        /// <summary>
        /// Polls every 200 ms on the calling thread, with no timeout, until the default queue no
        /// longer contains this cache.
        /// </summary>
        public void BlockUntilDone()
        {
            while(TaskScheduler.Default.Queue.Contains(this))
                System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// After the base abort, the cache is also dropped from the default queue that
        /// BlockUntilDone polls.
        /// </summary>
        public override void Abort()
        {
            base.Abort();
            
            TaskScheduler.Default.Queue.Remove(this);
        }

        /// <summary>
        /// Only starts copies: the names that Resolve returns are dropped here, and entries appear
        /// later, when each copy completes.
        /// </summary>
        protected override void AddFiles(List<string> files)
        {
            foreach(string location in files)
                Resolve(location);
        }

        /// <summary>
        /// Names starting with "@" are also deleted from disk in each cache directory. One try
        /// covers all directories of a name, so an error skips that name's remaining directories.
        /// </summary>
        protected override void ClearFiles(List<string> files)
        {
            base.ClearFiles(files);
            
            foreach(string location in files)
                if(location.StartsWith("@"))
                    try
                    {
                        foreach(string directory in locations)
                        {
                            string filePath= Path.Combine(directory, location);
                            
                            if(File.Exists(filePath))
                                File.Delete(filePath);
                        }
                    }
                    catch(Exception err)
                    {
                        Log.Error(err);
                    }
        }
        
        /// <summary>
        /// With no Fallback, an outside "x.jpg" gets a new .jpg file reserved in locations[0] and
        /// queued for copying with argument 10, and only that file's name is returned. With
        /// Fallback set, nothing is copied: an Invalid photo is registered under locations[0]
        /// concatenated with the location. The fallback branch returns the location unchanged, and
        /// so does any failure.
        /// </summary>
        public virtual string Resolve(string location)
        {
            if(location.StartsWith("@"))
                return location;
            
            if(Fallback!= null)
                OnResourceManagerChanged(locations[0]+ location, locations[0]+ location, false);
            else
                try
                {
                    string path= Resource.CreateFile(locations[0], Path.GetExtension(location));                            
                    
                    TaskScheduler.Default.Queue.Add(new FileCopyTask(this, location, path), 10);
                    
                    return Path.GetFileName(path);
                }
                catch(Exception err)
                {
                    Log.Error(err);
                }
            
            return location;
        }
        
        /// <summary>
        /// A location already listed as some resource's Original reuses that resource's cache name,
        /// so a duplicate path is copied only once.
        /// </summary>
        public string Resolve(string location, List<Resource> resources)
        {
            // In the set of resources..
            foreach(Resource resource in resources)
                // ..when the path is well-known use it instead
                if(String.Equals(resource.Original, location))
                    return resource.Location;
            
            Resource radii= new Resource(location);

            resources.Add(radii);
            
            location= Resolve(location);
            
            radii.Location= location;

            return location;
        }
        
        /// <summary>
        /// Keeps the input order and drops locations that were never registered as well as photos
        /// in the Invalid state.
        /// </summary>
        public List<string> WithoutUnresolved(List<string> locations)
        {
            List<string> resolved= new List<string>();
            Photo photo;
            
            foreach(string location in locations)
                if(data.TryGetValue(location, out photo) && photo.State!= PhotoState.Invalid)
                    resolved.Add(location);
            
            return resolved;
        }
        
        /// <summary>
        /// status true means the copy succeeded, and the photo is read from outLocation. If that
        /// read throws, or status is false, an Invalid photo named by inLocation is used instead.
        /// The key from OnFormat is appended to files and overwrites the entry in data.
        /// </summary>
        public void OnResourceManagerChanged(string inLocation, string outLocation, bool status)
        {
            string key= OnFormat(inLocation, outLocation);
            Photo photo= null;
            
            if(status)
                try
                {
                    photo= new Photo(new FileInfo(outLocation));
                }
                catch(Exception err)
                {
                    Log.Error(err);
                }
            
            if(photo== null)
                photo= new Photo(inLocation, PhotoState.Invalid);
            
            files.Add(key);
            data[key]= photo;
            
            OnChanged(new string[] { key });
        }
        
        /// <summary>
        /// A temporary cache also deletes its directories, after the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if(IsTemporary)
                foreach(string temp in locations)
                    Resource.DeleteDirectory(temp);
        }
        
        /// <summary>
        /// One queued copy from an outside path into a reserved cache file; Complete reports the
        /// outcome back to the owning cache.
        /// </summary>
        public class FileCopyTask: ITask
        {
            protected PhotoCache sender;
            
            protected string inLocation;
            protected string outLocation;
            protected int result;

            public FileCopyTask(PhotoCache sender, string inLocation, string outLocation)
            {
                this.sender= sender;

                this.inLocation= inLocation;
                this.outLocation= outLocation;
                
                result= -1;
            }
            
            /// <summary>
            /// result is -1 before any attempt and -2 after a success. Each IOException adds one,
            /// so -1 becomes 0, then 1 (both retried), then 2 (done), which allows at most three
            /// attempts. Any other exception ends the task at once, and Complete then reports
            /// failure.
            /// </summary>
            public bool Run()
            {
                bool done= true;
                
                try
                {
                    File.Copy(inLocation, outLocation, true);
                    
                    result= -2;
                }
                catch(System.IO.IOException err)
                {
                    result++;
                    
                    Log.Debug(err);
                    
                    if(result< 2)
                        done= false;
                }
                catch(Exception err)
                {
                    Log.Warning(err);
                }
                
                return done;
            }
            
            public void Complete()
            {
                sender.OnResourceManagerChanged(inLocation, outLocation, result== -2);
            }

            /// <summary>
            /// Matches the same cache by reference and the same source and target paths by value.
            /// </summary>
            public bool Equals(ITask obj)
            {
                FileCopyTask task= obj as FileCopyTask;
                
                if(task== null)
                    return false;
                if(task== this)
                    return true;
                if(sender!= task.sender)
                    return false;
                if(!inLocation.Equals(task.inLocation))
                    return false;
                if(!outLocation.Equals(task.outLocation))
                    return false;

                return true;
            }

            /// <summary>
            /// Matches by the owning cache reference alone.
            /// </summary>
            public bool MatchID(object id)
            {
                if(id!= sender)
                    return false;
                
                return true;
            }
        }
    }
}
