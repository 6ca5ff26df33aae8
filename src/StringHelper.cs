/*
 * Capitalise uppercases the first character and keeps the rest, e.g. "abc" gives "Abc".
 */
using System;

public class StringHelper
{
    public static string Capitalise(string str)
    {
        if (str.Length > 1)
        {
          return str.Substring(0, 1).ToUpper() + str.Substring(1, str.Length - 1);
        }
        return str.ToUpper();
    }
}
