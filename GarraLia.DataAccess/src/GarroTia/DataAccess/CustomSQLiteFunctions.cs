/*
 * Defines four scalar functions that SQLite queries can call by the names in their attributes;
 * SQLiteUtil's static constructor registers them. Three turn their argument into text, parse it as
 * a FileState and return the matching FileState check. The fourth returns the extension of a path
 * string.
 */
using System;
using System.Data.SQLite;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess
{
    [SQLiteFunction(Name = "IsWarningState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsWarningState : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            FileState state;
            // Enum.TryParse accepts either a member name or numeric text, so a column holding the
            // enum's name or its integer value both parse. A DBNull argument becomes an empty
            // string, fails to parse and falls through to the base implementation.
            if (Enum.TryParse(args[0].ToString(), out state))
            {
                return state.IsWarning();
            }
            return base.Invoke(args);
        }
    }

    [SQLiteFunction(Name = "IsErrorState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsErrorState : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            FileState state;
            if (Enum.TryParse(args[0].ToString(), out state))
            {
                return state.IsError();
            }
            return base.Invoke(args);
        }
    }

    [SQLiteFunction(Name = "IsRemovedState", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteIsRemovedState : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            FileState state;
            if (Enum.TryParse(args[0].ToString(), out state))
            {
                return state.IsRemoved();
            }
            return base.Invoke(args);
        }
    }

    [SQLiteFunction(Name = "GetFileExtension", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class SQLiteGetFileExtension : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            var name = args[0].ToString();

            // The condition decrements before the body runs, so the scan starts at the last
            // character and walks backwards; an empty string skips the loop and yields an empty
            // result.
            for (var i = name.Length; --i >= 0;)
            {
                var ch = name[i];

                // The result keeps the dot: "dir/a.b.txt" meets the last dot at index 7 and
                // returns ".txt", while "name." ends in the dot and returns an empty string.
                if (ch == '.')
                {
                    if (i != (name.Length - 1))
                        return name.Substring(i, name.Length - i);

                    return string.Empty;
                }

                // A separator met before any dot ends the search, so a dot in a directory name is
                // never taken: "my.dir/file" returns an empty string.
                if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
                    break;
            }

            return string.Empty;
        }
    }
}
