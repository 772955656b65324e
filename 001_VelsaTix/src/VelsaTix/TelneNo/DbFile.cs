using System;
using System.IO;
using System.Reflection;
using MelveZo;

namespace VelsaTix.TelneNo
{
	/// <summary>
	/// Static helpers for Jet database files. Failures return false or an empty string and leave
	/// the reason in LastException.
	/// </summary>
	public class DbFile
	{
		//======================================================================
		#region Static members
		//======================================================================

		//======================================================================
		public static Exception LastException{get;private set;}

		//======================================================================
		/// <summary>
		/// create a zipped copy of the db and put it in backupFolder
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="backupFolder"></param>
		/// <returns>the zipped copy path</returns>
		//======================================================================
		public static string DoBackup(string fileName, string backupFolder)
		{
			//------------------------------------------------------
			// init
			//------------------------------------------------------
			FileInfo fileToCompact = new FileInfo(fileName);
			// For "data.mdb" this gives backupFolder + "data_yyyyMMddHHmmss.mdb". backupFolder is
			// joined directly, so it must end with a path separator.
			string tmpPath = backupFolder + fileToCompact.Name.Replace(fileToCompact.Extension, string.Empty) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")+ fileToCompact.Extension;
			Zipper zip;
			
			//------------------------------------------------------
			// Backing up the db file to the new location
			//------------------------------------------------------
			if (CompactDatabase(fileName, tmpPath))
			{
				//------------------------------------------------------
				// zip the new db file
				//------------------------------------------------------
				zip = new Zipper(tmpPath.Replace(fileToCompact.Extension,".zip"), tmpPath);
				if (zip.Zip())
				{
					//------------------------------------------------------
					// remove the unzipped copy
					//------------------------------------------------------
					File.Delete(tmpPath);
					return zip.ZipPath;
				}
				else
					return tmpPath;
			}
			else
				return string.Empty;
		}

		//======================================================================
		/// <summary>
		/// Compact the jet database to reduce its size
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		//======================================================================
		public static bool Compact(string fileName)
		{
			return CompactDatabase(fileName, string.Empty);
		}

		//======================================================================
		/// <summary>
		/// Compact the jet database to reduce its size
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="destFile">if empty, the original file is replaced by the compacted file</param>
		/// <returns></returns>
		//======================================================================
		private static bool CompactDatabase(string sourceFile, string destFile)
		{
			FileInfo fileToCompact = new FileInfo(sourceFile);
			if (!fileToCompact.Exists)
			{
				LastException = new Exception("Cannot find the database file");
				return false;
			}

			// A .ldb file beside the database means Jet has it open, so compacting is refused.
			string tempFile = fileToCompact.FullName.Replace(fileToCompact.Extension, ".ldb");
			if (File.Exists(tempFile))
			{
				LastException = new Exception("The database is lock");
				return false;
			}

			try
			{
				// With no destination, the database is compacted into a generated file in the same
				// folder, which then replaces the source.
				string tmpPath = (destFile == string.Empty)? FileIO.GenerateFileName(fileToCompact.DirectoryName, ".mdb"):destFile;
				// Both the source and the target connection strings use Jet engine type 5.
				object[] oParams = {"Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ sourceFile + ";Jet OLEDB:Engine Type=5","Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ tmpPath + ";Jet OLEDB:Engine Type=5"};
				// The JRO engine is created late-bound from its ProgID, so there is no
				// compile-time reference to it.
				object engine = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
				engine.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, engine, oParams);

				//-- if the dest file is not specified, compact the  original file then delete it
				if (destFile == string.Empty)
				{
					// The original is deleted first because File.Move does not overwrite an
					// existing file.
					fileToCompact.Delete();
					System.IO.File.Move(tmpPath, sourceFile);
				}
				System.Runtime.InteropServices.Marshal.ReleaseComObject(engine);
				return true;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return false;
			}
			
		}

		#endregion Static methods
	}
}
