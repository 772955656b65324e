/*
 * Deletes temporary portfolio folders in two passes: a folder whose cache file is not yet marked
 * removable is marked and saved, and a later pass that finds the mark deletes the whole folder.
 * Only subfolders of the temporary-files directory that contain the cache file are examined. Other
 * subfolders are left untouched.
 */
using System;

namespace VelsaTix.MelveZo.TemporaryResourcesCollector
{
    public class PortfolioCollector : Collector
    {
        public PortfolioCollector() : base() { }

        public PortfolioCollector(ICollector decoratedCollector): base()
        {
            this.New(decoratedCollector);  
        }

        protected override void DoCurrentCollect()
        {
            // Test if directory exists (first use)
            global::MelveZo.AppSettings cList = global::MelveZo.AppSettings.GetInstance();

            string cPath = String.Format(@"{0}UserResources\TemporaryFiles\", cList[global::MelveZo.AppSettings.eKey.PATHSyvonixVista]);

            // A missing directory means nothing was ever created, so there is nothing to collect.
            if (!System.IO.Directory.Exists(cPath))
                return;

            // Loop on "Portfolio_UNIQUEID" folder
            string[] cDirList = System.IO.Directory.GetDirectories(cPath);
            string cDirName, cCacheFileName;
            foreach (string cDir in cDirList)
            {
                // The trailing backslash is needed because the cache path and the deletion path
                // are built by plain concatenation.
                cDirName = cDir + @"\";

                // Look for pCache.xml file inside
                cCacheFileName = cDirName + "pCache.xml";

                if (System.IO.File.Exists(cCacheFileName))
                    this.CleanDirectory(cDirName, cCacheFileName);
            }
        }
        
        /// <summary>
        /// Marks the folder on the first visit and deletes it on the next.
        /// </summary>
        private void CleanDirectory(string directoryPath, string cacheFile)
        {
            // Read Cache File
            global::Analysis.UserData.ICachePortfolio cCache = new global::Analysis.UserData.CachePortfolio(cacheFile);

            if (cCache.IsRemovable)
            {
                // Delete the folder and its references
                global::MelveZo.FileIO.DeleteDirectory(directoryPath);
                // Returning here skips saving a cache file whose folder was just deleted.
                return;
            }

            // Allow the next collector to delete it.
            cCache.IsRemovable = true;

            // Save file
            global::Analysis.UserData.CachePortfolio.SaveToDisk(cCache, cacheFile);
        }

    }
}
