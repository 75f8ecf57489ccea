namespace GarraLia.ServiceCommon.SystemIO
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Path interface
    /// </summary>
    public interface IPath
    {
        /// <summary>
        /// Combine two path
        /// </summary>
        string Combine(string path1, string path2);

		/// <summary>
		/// Combine three path
		/// </summary>
		string Combine(string path1, string path2, string path3);

		/// <summary>
		/// Get root of a path
		/// </summary>
		string GetPathRoot(string path);

		/// <summary>
		/// Get global root of a path
		/// </summary>
		string GetGlobalPathRoot(string path);

		/// <summary>
		/// Get directory name from path
		/// </summary>
		string GetDirectoryName(string path);

        /// <summary>
        /// Get long form of a path
        /// </summary>
        string GetLongPath(bool useVss, string path);

		/// <summary>
		/// Get file name
		/// </summary>
		string GetFileName(string filename);

        string GetTempFilename();
        string TempFolder { get; }
		string GetFullPath(string path);
		/// <summary>
		/// Test a path with IsValidPath before calling GetFullPath when the input may be malformed.
		/// </summary>
		bool IsValidPath(string path);
		/// <summary>
		/// Returns an IEnumerable, so enumerate it once or copy it to a list if it is needed more
		/// than once.
		/// </summary>
		IEnumerable<string> GetAncestors(string path);

		/// <summary>
		/// Gets the time when the current file or directory was last changed
		/// </summary>
		/// <param name="useVss"></param>
		/// <param name="fullName"></param>
		/// <returns></returns>
		DateTime GetChangeTime(bool useVss, string fullName);
	}
}
