/*
 * Saves and loads trials progress as JSON in "the_trials.txt", resolved against the process's
 * current working directory.
 */
using System.Diagnostics;
using System.IO;

namespace RALRENOR.GameModes.Trials
{
	class TheTrialsFile
	{
		private string FileName
		{
			get { return "the_trials"; }
		}

		private string FileSuffix
		{
			get { return ".txt"; }
		}

		private string FullFileName
		{
			get { return FileName + FileSuffix; }
		}

		public TheTrialsInstance Load(TheTrialsData data)
		{
			// File.ReadAllText throws if the file does not exist.
			string src = File.ReadAllText(FullFileName);
			TheTrialsInstance trials = null;
		    JsonUtil.Deserialize(src, ref trials);
		    // The file must deserialize to a non-null instance, or this call throws.
		    // PostDeserialize then relinks the loaded progress to the given data.
		    trials.PostDeserialize(data);

			return trials;
		}

		public void Save(TheTrialsInstance theTrials)
		{
			string result = JsonUtil.Serialize(theTrials ,false);
			
			File.WriteAllText(FullFileName, result);
			// After writing, the file's absolute path is passed to Process.Start.
			Process.Start(Path.GetFullPath(FullFileName) );
		}

	}
}
