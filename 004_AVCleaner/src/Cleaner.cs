/*
 * Runs one cleaning pass in three steps. First, it empties the recycle bin only when "--empty-bin"
 * is among the arguments. Next, it runs the main temporary-resource collector. Last, it moves old
 * log files into a dated zip in the configured backup folder. A failed bin cleanup is printed and
 * the run goes on. The log backup returns silently on a missing logs folder, no files, an empty
 * backup setting, a failed folder creation or a failed zip. Settings come from the AppSettings
 * instance fetched in the constructor.
 */
using System;
using System.Collections;
using System.IO;
using MelveZo;
using TelneNo;
using VelsaTix.MelveZo.TemporaryResourcesCollector;

namespace AVCleaner
{
    internal class Cleaner
    {
        private static Cleaner _instance = null;

        public static Cleaner GetInstance()
        {
            // Creates the shared instance on the first call and returns that same object on later
            // calls.
            return _instance ?? (_instance = new Cleaner());
        }

        private readonly AppSettings _settings = null;

        public Cleaner()
        {
            _settings = AppSettings.GetInstance();
        }

        public void Clean(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                // The flag may sit at any position, and repeating it has no extra effect.
                bool empty = false;
                foreach (string arg in args)
                {
                    if (arg == "--empty-bin")
                    {
                        empty = true;
                    }
                }
                if (empty)
                {
                    Console.WriteLine("Cleaning the recycle bin");
                    RecycleBin recycleBin = new RecycleBin();
                    if (!recycleBin.RemoveAll())
                    {
                        Console.WriteLine("Error while cleaning the recycle bin:\r\n" + recycleBin.LastException.Message);
                    }
                    else
                    {
                        Console.WriteLine("Recycle bin successfully cleaned");
                    }
                }
            }
            // These steps run whether the bin step was skipped, failed or succeeded.
            CleanResources();
            BackupLogs();
        }

        private void CleanResources()
        {
            Console.WriteLine("Cleaning temporary files");
            ICollector collector = CollectorFactory.GetMainCollector();
            collector.Collect();
        }

        private void BackupLogs()
        {
            Console.WriteLine("Backuping logs files");
            string logsFolder = _settings[AppSettings.eKey.SyvonixVistaLogsFolder] + @"\Logs\";
            if (!Directory.Exists(logsFolder))
                return;
            string[] logsFiles = Directory.GetFiles(logsFolder);
            if (logsFiles.Length == 0)
                return;
            string backupFolder = _settings[AppSettings.eKey.LogsBackupFolder];
            if (backupFolder.Length == 0)
                return;
            if (!Directory.Exists(backupFolder))
            {
                try
                {
                    Directory.CreateDirectory(backupFolder);
                }
                catch
                {
                    return;
                }
            }
            // The archive name holds only the day, e.g. backupFolder\yyyy-MM-dd-logsBackup.zip, so
            // two runs on one day target the same path.
            backupFolder = backupFolder +
                @"\" + DateTime.Now.ToString("yyyy-MM-dd") + @"-logsBackup.zip";
            Zipper zip = new Zipper(backupFolder);
            // Falls back to 30 days when the BackupLogsJobDays setting is not a number.
            int backupDays = 30;
            if (MathUsefull.IsNumber(_settings[AppSettings.eKey.BackupLogsJobDays]))
            {
                backupDays = Converter.ToInt(_settings[AppSettings.eKey.BackupLogsJobDays]);
            }
            ArrayList deletedFile = new ArrayList();
            foreach (string file in logsFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                // A file is archived when it was last written more than backupDays ago; with 30
                // days, a file written 40 days ago qualifies.
                if (fileInfo.LastWriteTime.AddDays(backupDays) < DateTime.Now)
                {
                    deletedFile.Add(file);
                    zip.AddFile(file);
                }
            }
            // Writes no archive when no file is old enough.
            if (deletedFile.Count == 0)
                return;
            // Originals are deleted only after Zip reports success, so a failed archive leaves
            // every log in place.
            if (!zip.Zip())
                return;
            foreach (string file in deletedFile)
            {
                try
                {
                    // Failures are swallowed, and an undeleted file still qualifies on the next
                    // run.
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
