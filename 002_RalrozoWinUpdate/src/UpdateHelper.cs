/*
 * Kills every process with the given name, returning false if any Kill throws, and true when all
 * succeed or none match.
 */
namespace Ralrozo.Win.Update
{
	public class UpdateHelper
	{
		public static bool KillProcessByName(string processName)
		{
			bool rtn = true;
			System.Diagnostics.Process[] aProcess = System.Diagnostics.Process.GetProcessesByName(processName);
			if ( aProcess != null && aProcess.Length > 0 )
			{
				for(int i=0; i<aProcess.Length; i++)
				{
					try{
						aProcess[i].Kill();
					}
					catch
					{
						rtn = false;
					}
				}
			}
			return rtn;
		}
	}
}
