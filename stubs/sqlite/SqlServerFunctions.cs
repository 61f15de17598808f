// Part of the SQL Server -> SQLite replacement: SQL Server's CHARINDEX and REVERSE, which the EF6
// SQLite provider's SQL calls for string Contains/StartsWith/IndexOf and EndsWith, as SQLite functions.
using System;
using System.Data.SQLite;

namespace DMS.API
{
    public static class SqlServerFunctions
    {
        public static void Register()
        {
            SQLiteFunction.RegisterFunction(typeof(CharIndex));
            SQLiteFunction.RegisterFunction(typeof(Reverse));
        }

        // CHARINDEX(find, text [, start]): 1-based position of find in text from start, 0 when absent;
        // case is ignored, as under SQL Server's default collation.
        [SQLiteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class CharIndex : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull || args[1] is DBNull) return null;
                int start = args.Length > 2 ? Math.Max(Convert.ToInt32(args[2]) - 1, 0) : 0;
                string text = Convert.ToString(args[1]);
                return start > text.Length ? 0 : text.IndexOf(Convert.ToString(args[0]), start, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        [SQLiteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Reverse : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] is DBNull) return null;
                char[] text = Convert.ToString(args[0]).ToCharArray();
                Array.Reverse(text);
                return new string(text);
            }
        }
    }
}
