using System;
using Microsoft.Win32;
using System.IO;
using MelveZo;


namespace TelneNo
{
	/// <summary>
	/// Summary description for DbFile.
	/// </summary>
	public class DbFile
	{
		private static Exception s_LastException;
		/// <summary>
		/// For example, C:\db\main.mdb with folder D:\bk\ gives D:\bk\main_20240131120000.mdb and
		/// then a .zip of it. The folder must end with a separator. Returns an empty string on
		/// failure; the reason is in LastException.
		/// </summary>
		public static string DoBackup(string FileName, string BackupFolder)
		{
			// prepare backup name the format is baseName.Extanstion
			// result file name will be baseName_yyyymmdd_hhmmss.Extenstion
			FileInfo fileinfo = new FileInfo(FileName);
			// Replace removes every occurrence of the extension text in the name, not only the
			// trailing one.
			string strBackupFile = BackupFolder + fileinfo.Name.Replace(fileinfo.Extension, "")
								+ "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + fileinfo.Extension;
			// prepare zip class instance (if applicatble)
			Zipper zip;
			// first time, we make sure the database is on compact mode
			if (CompactDatabase(FileName, strBackupFile))
			{
				zip = new Zipper(strBackupFile.Replace(fileinfo.Extension, ".zip"), strBackupFile);
				if (zip.Zip())
				{
					// remove the unzippped file as the zip file contains it too 
					File.Delete(strBackupFile);
					//hence zipped file is returned
					return zip.ZipPath;
				}
				else
				{
					//return backup file name 
					return strBackupFile;
				}		
			}
			//report failure
			return string.Empty;
			
		}
		public static bool Compact(string FileName)
		{
			return CompactDatabase(FileName, string.Empty);
		}
		/// <summary>
		/// Compacts through JRO into DestFile. With an empty DestFile, the compacted temporary file
		/// replaces the source.
		/// </summary>
		private static bool CompactDatabase(string SourceFile, string DestFile)
		{
			//If the file doesn't exists
			FileInfo fileinfo = new FileInfo(SourceFile);
			if (!fileinfo.Exists)
			{
				s_LastException = new Exception("Cannot find the database file");
				return false;
			}
			// An .ldb file means the database is open, and JRO cannot compact a database that is
			// in use.
			string strLockFile = fileinfo.FullName.Replace(fileinfo.Extension, ".ldb");
			if (File.Exists(strLockFile)) 
			{
				s_LastException = new Exception("The database is lock");
				return false;
			}
			
			try
			{				
				//If the destination file is empty string, we create a temporary one.
				string strBackupFileName = (DestFile == string.Empty) ? FileIO.GenerateFileName(fileinfo.DirectoryName, ".mdb") : DestFile;
				//The params for compacting the database
				object[] arrParams = {"Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ SourceFile +";Jet OLEDB:Engine Type=5",
										"Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ strBackupFileName +";Jet OLEDB:Engine Type=5"};
				object comObject = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
				//Call the dynametical method of the comObject
				comObject.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, comObject, arrParams);
				if (DestFile == string.Empty ) 
				{
					// The source is deleted before the move; if the move fails, only the temporary
					// file is left.
					fileinfo.Delete();
					File.Move(strBackupFileName, SourceFile);
				}
				//Release the COM object
				System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
				comObject = null;
				return true;	
			}
			catch(Exception ex)
			{
				s_LastException = ex;
				return false;
			}
		}
		public static Exception LastException
		{
			get { return s_LastException;}
		}
	}
}
