/*
 * A photo list with no directory of its own, whose contents come from an explicit list of file
 * paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenrinix.Core.Utils;

namespace Fenrinix.Core
{
    public class VirtualPhotoList: PhotoList
    {
        public VirtualPhotoList(): base((string)null, false, false)
        {
        }

        /// <summary>
        /// Clear is given the new list first, and a change in the count of files afterwards counts
        /// as a change. Paths not yet in data then get a Photo built from their FileInfo; a path
        /// that fails is logged and skipped, and a null list only clears. Listeners are notified
        /// once, after sorting, and only when something changed.
        /// </summary>
        public void SetFiles(List<string> files)
        {
            int fileCount= this.files!= null ? this.files.Count : 0;
            bool changed= false;

            Clear(files, false);

            if((this.files!= null ? this.files.Count : 0)!= fileCount)
                changed= true;

            if(files!= null)
            {
                if(this.files== null)
                    this.files= new List<string>();
                
                foreach(string location in files)
                    if(!data.ContainsKey(location))
                    {
                        try
                        {
                            FileInfo fileInfo= new FileInfo(location);

                            data[location]= new Photo(fileInfo);
                            this.files.Add(location);
                            changed= true;
                        }
                        catch(Exception err)
                        {
                            Log.Error(err);
                        }
                    }
            }
            
            if(changed)
            {
                Sort();
                OnChanged(null);
            }
        }
    }
}
