/*
 * Gathers unrelated static utilities: type lookups that fall back to the assembly named by
 * PROJECT_NAME, a cached list of types, a number format with "." as its decimal separator,
 * byte-size text, enum reflection, list extensions that change the list in place, and string and
 * path helpers. PROJECT_NAME must be set before GetType relies on its fallback. NumberFormat and
 * GetLocalTypes are built on first use and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CalteRia.System.Utilities;
using Paris.System;
using Paris.System.Input;
using Paris.System.Utilities;
using Paris;

namespace CalteRia.System.Helper
{
    public static class Helpers
    {
        public static string PROJECT_NAME = "";

        private static NumberFormatInfo _numberFormatInfo = null;
        public static NumberFormatInfo NumberFormat
        {
            get
            {
                // Clones the installed UI culture's format so that the shared culture object stays
                // untouched, and forces only the decimal separator to ".".
                if (_numberFormatInfo == null)
                {
                    var cultureInfo = CultureInfo.InstalledUICulture;
                    _numberFormatInfo = (NumberFormatInfo)cultureInfo.NumberFormat.Clone();
                    _numberFormatInfo.NumberDecimalSeparator = ".";
                }
                return _numberFormatInfo;
            }
        }

        public static Type GetType(string typeName)
        {
            Type ret = Type.GetType(typeName);

            // On a miss, a qualified name such as "A.B, Paris" has every ", Paris" replaced by ",
            // " plus PROJECT_NAME, and a bare "A.B" gets ", " plus PROJECT_NAME appended; null
            // comes back if both tries fail.
            if(ret == null)
            {
                if(typeName.Contains(','))
                {
                    typeName = typeName.Replace(", Paris", ", " + PROJECT_NAME);
                    ret = Type.GetType(typeName);
                }
                else
                    ret = Type.GetType(typeName + ", " + PROJECT_NAME);
            }

            return ret;
        }

        public static string SimplifyContextName(string contextName)
        {
            if (!string.IsNullOrEmpty(contextName))
            {
                // Keeps the text before the first comma, so "Game.Menu, Asm" becomes "Game.Menu";
                // null, empty and comma-free names are returned unchanged.
                int idx = contextName.IndexOf(",");
                if (idx >= 0)
                {
                    return contextName.Substring(0, idx);
                }
            }
            return contextName;
        }

        private static Type[] _localTypes = null;
        public static Type[] GetLocalTypes()
        {
            // Assemblies loaded after the first call are never included, because the array is
            // cached; only assemblies whose AssemblyInfo.Company value contains a fixed substring
            // are kept.
            if (_localTypes == null)
            {
                Assembly[] ass = AppDomain.CurrentDomain.GetAssemblies();
                _localTypes = ass.Where(ass => AssemblyInfo.Company(ass).Contains("Tribute")).SelectMany(x => GetLoadableTypes(x)).ToArray();
            }
            return _localTypes;
        }

        public static int GetValueHash(object value)
        {
            // quick & dirty hashcode calculation
            if (value == null) return 0;

            // A list's hash is the sum of each element's hash plus its 1-based position, recursing
            // into nested lists, so [a, b] gives hash(a)+1 + hash(b)+2. An empty list gives 0, the
            // same as null.
            global::System.Collections.IList list = value as global::System.Collections.IList;
            if (list != null)
            {
                int sum = 1;
                int hash = 0;
                foreach (object obj in list)
                {
                    hash += GetValueHash(obj) + sum;
                    sum++;
                }
                return hash;
            }
            else
            {
                return value.GetHashCode();
            }
        }

        public static IEnumerable<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // A failed load still carries the types that did load, with null in the failed
                // slots, and those nulls are dropped.
                return e.Types.Where(t => t != null);
            }
        }

        static StringBuilder _sizeConverter = new StringBuilder(25);

        public static string ToHumanReadableByteSize(int i)
        {

            StringBuilder formatedByteSize = _sizeConverter;
            formatedByteSize.Clear();

            formatedByteSize.Append((i < 0 ? "-" : ""));

            // Negative sizes get a leading "-" and the magnitude is formatted; negating through
            // double keeps int.MinValue from overflowing.
            double readable = i < 0 ? -(double)i : i;

            string suffix;

            // For GB and MB the shift by 20 or 10 bits and the shared division by 1024 below
            // finish the scaling: 3,221,225,472 >> 20 is 3072, and 3072 / 1024 prints "3 GB". KB
            // divides once, so 1536 prints "1.5 KB"; values under 1024 print as "512 B".
            if (readable >= 0x40000000) // 1024 * 1024 * 1024
            {
                suffix = "GB";
                readable = ((long)readable >> 20);
            }
            else if (readable >= 0x100000) // 1024 * 1024
            {
                suffix = "MB";
                readable = ((long)readable >> 10);
            }
            else if (readable >= 0x400)    // 1024
            {
                suffix = "KB";
                readable = (long)readable;
            }
            else
            {
                formatedByteSize.Append(readable.ToString("0 B"));
                return formatedByteSize.ToString();
            }

            readable /= 1024;

            formatedByteSize.Append(readable.ToString("0.## "));
            formatedByteSize.Append(suffix);

            return formatedByteSize.ToString();
        }

        public static T[] GetEnumValues<T>()
        {
            var type = typeof(T);
            if (!type.IsEnum)
                throw new ArgumentException(String.Format("Type '{0}' is not an enum", type.Name));

            // Enum members are the public static literal fields of the type; they come back cast
            // to T, in the order reflection lists them.
            return type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsLiteral)
                .Select(field => (T)field.GetValue(null))
                .ToArray();
        }

        public static string[] GetEnumStrings<T>()
        {
            var type = typeof(T);
            if (!type.IsEnum)
                throw new ArgumentException(String.Format("Type '{0}' is not an enum", type.Name));

            return type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsLiteral)
                .Select(field => field.Name)
                .ToArray();
        }


        public static Value GetValueOrDefault<Key, Value>(this Dictionary<Key, Value> dict, Key key, Value defaultValue = null) where Value : class
        {
            Value result;
            return dict.TryGetValue(key, out result) ? result : defaultValue;
        }

        public static void Shuffle<T>(this IList<T> list, Random rand)
        {
            // Walks from the last index down to 1, swapping each slot with an index drawn by
            // ParisMath.GetRandom between 0 and i.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int swapIndex = ParisMath.GetRandom(rand, 0, (int)i);
                T tmp = list[(int)swapIndex];
                list[(int)swapIndex] = list[(int)i];
                list[(int)i] = tmp;
            }
        }

        public static void Shrink<T>(this IList<T> list, int size)
        {
            // A negative size acts as 0 and clears the list, and a size at or above Count changes
            // nothing; items are removed from the end.
            size = Math.Max(size, 0);

            while (list.Count > size)
            {
                list.RemoveAt(list.Count - 1);
            }
        }


        public static void Repeat<T>(this IList<T> list, int repetitions)
        {
            // Count is captured first so that only the original elements are copied: [a, b] with 3
            // becomes [a, b, a, b, a, b]. Negative counts leave the list as it is.
            int size = list.Count;

            // we want to completely clear it
            if (repetitions == 0)
            {
                list.Clear();
                return;
            }

            // no modifications
            if (repetitions == 1)
            {
                return;
            }

            for (int i = 0; i < repetitions - 1; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    list.Add(list[j]);
                }
            }
        }

        public static T PopAt<T>(this IList<T> list, int index)
        {
            // Reads before removing, so an out-of-range index fails before anything is removed;
            // this makes PopFront and PopBack fail on an empty list.
            T result = list[index];
            list.RemoveAt(index);
            return result;
        }

        public static T PopFront<T>(this IList<T> list)
        {
            return PopAt(list, 0);
        }

        public static T PopBack<T>(this IList<T> list)
        {
            return PopAt(list, list.Count - 1);
        }

        public static string RemoveDiacritics(string input)
        {
            // Decomposing splits accents off as NonSpacingMark characters, which are dropped
            // before recomposing, so "café" becomes "cafe".
            string stFormD = input.Normalize(NormalizationForm.FormD);
            int len = stFormD.Length;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < len; i++)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(stFormD[i]);
                if (uc != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(stFormD[i]);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static IEnumerable<T> FastReverse<T>(this IList<T> items)
        {
            // Lazy: the list is indexed during enumeration, not when this is called.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                yield return items[i];
            }
        }

        public static string ToCamelCase(this string str)
        {
            // Uses the current culture's title casing, so "hello world" becomes "Hello World";
            // null and strings of length 0 or 1 come back unchanged.
            if (!String.IsNullOrEmpty(str) && str.Length > 1)
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
            else
                return str;
        }

        /// <summary>
        /// http://stackoverflow.com/a/155486/1970520
        /// </summary>
        public static string SplitCamelCase(this string str)
        {
            // The inner pass splits a run of capitals before a capital-lowercase pair ("XMLParser"
            // becomes "XML Parser"); the outer pass splits a lowercase letter from a following
            // non-lowercase one ("myValue" becomes "my Value", "v2" becomes "v 2").
            return Regex.Replace(
                Regex.Replace(
                    str,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"
                ),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2"
            );
        }

        public static string ByteSizeToString(int size)
        {
            // Uses 1000, not 1024: 1500 gives "1.50KB", and 1000 prints "1000B".
            return size > 1000 ? (((float)size / 1000.0f).ToString("0.00") + "KB") : size.ToString() + "B";
        }

        /// <summary>
        /// http://stackoverflow.com/a/987485/1970520
        /// </summary>
        public static string GetExactPathName(string pathName)
        {
            // Rebuilds the path from the root down, taking each name's casing as stored on disk;
            // the root is upper-cased, and paths that don't exist come back unchanged.
            if (!File.Exists(pathName) && !Directory.Exists(pathName)) return pathName;

            DirectoryInfo di = new DirectoryInfo(pathName);
            if (di.Parent != null)
            {
                return Path.Combine(GetExactPathName(di.Parent.FullName), di.Parent.GetFileSystemInfos(di.Name)[0].Name);
            }
            else
            {
                return di.Name.ToUpper();
            }
        }

        public static string ValidatePath(string path)
        {
            return path;
        }
    }
}
