using System.IO;
using Mono.Data.Sqlite;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.DataAccess
{
    /// <summary>
    /// Exposes a one-argument scalar SQL function. The argument is turned into a string, so a NULL
    /// column value throws a NullReferenceException before SqlFunctions is reached.
    /// </summary>
    [SqliteFunction(Name = "IsWarningState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsWarningState : SqliteFunction
    {
        public override object Invoke(object[] args) =>
            SqlFunctions.IsWarningState(args[0].ToString());
    }
    [SqliteFunction(Name = "IsErrorState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsErrorState : SqliteFunction
    {
        public override object Invoke(object[] args) =>
            SqlFunctions.IsErrorState(args[0].ToString());
    }

    [SqliteFunction(Name = "IsRemovedState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsRemovedState : SqliteFunction
    {
        public override object Invoke(object[] args) =>
            SqlFunctions.IsRemovedState(args[0].ToString());
    }

    [SqliteFunction(Name = "GetFileExtension", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteGetFileExtension : SqliteFunction
    {
        public override object Invoke(object[] args) =>
            SqlFunctions.GetFileExtension(args[0].ToString());
    }

    /// <summary>
    /// Function embedded into SQL Query to filter row based on stored data
    /// </summary>
    internal static class SqlFunctions
    {
        /// <summary>
        /// Indicate if the state is a warning state.
        /// </summary>
        /// <param name="args">a string representing the state</param>
        /// <returns>true if the state is a warning state, false otherwise</returns>
        /// <seealso cref="FileStateHelper.IsWarning"/>
        public static bool IsWarningState(string args) =>
            FileState.TryParse(args, out FileState state)
            && state.IsWarning();
        
        /// <summary>
        /// Indicate if the state is an error state.
        /// </summary>
        /// <param name="args">a string representing the state</param>
        /// <returns>true if the state is an error state, false otherwise</returns>
        /// <seealso cref="FileStateHelper.IsError"/>
        public static bool IsErrorState(string args) =>
            FileState.TryParse(args, out FileState state)
            && state.IsError();
        
        /// <summary>
        /// Indicate if the state is a removed state.
        /// </summary>
        /// <param name="args">a string representing the state</param>
        /// <returns>true if the state is a removed state, false otherwise</returns>
        /// <seealso cref="FileStateHelper.IsRemoved"/>
        public static bool IsRemovedState(string args) =>
            FileState.TryParse(args, out FileState state)
            && state.IsRemoved();

        /// <summary>
        /// Get the file name extension (including the period "."). If not found, return an empty string.
        /// </summary>
        /// <param name="args">a string representing the path</param>
        public static string GetFileExtension(string args)
        {
            // Scans backward from the end. The first '.' found before any directory or volume
            // separator marks the extension. Examples: "a/b.txt" gives ".txt", "a.b/c" gives "",
            // and "file." gives "".
            var s = args;
            var i = s.Length;

            while (--i >= 0)
            {
                var ch = s[i];

                if (ch == '.')
                {
                    if (i != s.Length - 1)
                        return s.Substring(i, s.Length - i);
                    return string.Empty;
                }

                if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
                    break;
            }

            return string.Empty;
        }
    }
}
