/*
 * Decides whether two rows of string fields are equal and hashes them so that equal rows get equal
 * hash codes, which lets the class serve as a comparer for hash sets, dictionaries or Distinct.
 * Every field passes through PrepareField before it is compared or hashed. Equals may pad the
 * shorter row with empty fields, and GetHashCode ignores row length. The WhiteSpaces setter builds
 * the regex that PrepareField relies on, so it must run before any comparison, as the
 * parameterless constructor ensures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MineRia.FileHandlers
{
    public class CSVRecordsEqualityComparer : IEqualityComparer<IList<string>>
    {
        public bool CaseSensitive { get; set; }
        public bool IgnoreWhiteSpaceDifferences { get; set; }
        public bool AutoAppend { get; set; }

        char[] whiteSpaces;
        public char[] WhiteSpaces
        {
            get { return whiteSpaces; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                whiteSpaces = value;
                // The pattern is rebuilt on every assignment of a set that is not empty (PrepareField
                // leaves fields as they are with an empty one), so it always matches runs of one or
                // more characters from the current set, with regex metacharacters escaped, and with
                // them ']' and '-', which Regex.Escape leaves as they are but a character class does not.
                if (whiteSpaces.Length != 0)
                    whiteSpaceMatcher = new Regex(string.Format("[{0}]+", Regex.Escape(new string(whiteSpaces)).Replace("]", @"\]").Replace("-", @"\-")));
            }
        }

        private Regex whiteSpaceMatcher;

        string PrepareField(string field)
        {
            // With an empty set, fields are left as they are. With the default set, "  New\t\tYork
            // " is trimmed and then collapsed to "New York".
            if (IgnoreWhiteSpaceDifferences && whiteSpaces.Length != 0)
            {
                field = whiteSpaceMatcher.Replace(field.Trim(whiteSpaces), " ");                
            }
            return field;
        }

        public bool Equals(IList<string> x, IList<string> y)
        {
            if (x == null)
                throw new ArgumentNullException("x");
            if (y == null)
                throw new ArgumentNullException("y");

            if (x.Count != y.Count)
            {
                // Padding works on copies, so the caller's lists are never changed. With padding,
                // ["a"] and ["a", ""] compare as equal.
                if (AutoAppend)
                {
                    var len = Math.Max(x.Count, y.Count);
                    
                    var xc = new List<string>(len);                                        
                    xc.AddRange(x);
                    while(xc.Count < len)
                        xc.Add(string.Empty);                    
                    x = xc;

                    var yc = new List<string>(len);
                    yc.AddRange(y);
                    while (yc.Count < len)                    
                        yc.Add(string.Empty);
                    y = yc;
                    
                }
                else
                {
                    return false;
                }
                
                
            }

            for (int i = 0; i < x.Count; i++)
            {                
                string f1 = PrepareField(x[i]) , f2 = PrepareField(y[i]);

                // The third argument true means case is ignored, so "abc" matches "ABC" when
                // CaseSensitive is false.
                if (string.Compare(f1, f2, !CaseSensitive) != 0)
                    return false;
            }

            return true;
        }

        public int GetHashCode(IList<string> obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            int hashCode = 0;
            foreach (var item in obj)
            {
                string preparedItem = PrepareField(item);
                // Upper-casing matches the case-insensitive comparison in Equals, so rows that
                // Equals treats as equal also hash alike.
                if ( !CaseSensitive)
                    preparedItem = preparedItem.ToUpper();

                // Each character is shifted left by its position within the field modulo 16, and
                // the shift restarts for every field. For example, "AB" adds 65 + (66 << 1) = 197.
                // Empty fields add 0, which keeps the hash consistent with padding in Equals.
                int shift = 0;
                foreach (var c in preparedItem)
                {
                    hashCode += c << shift;
                    shift = (shift + 1) % 16;
                }
            }
            return hashCode;
        }

        public CSVRecordsEqualityComparer()
        {
            CaseSensitive = false;
            AutoAppend = true;
            IgnoreWhiteSpaceDifferences = true;
            WhiteSpaces = new char[] { ' ', '\t', '\v' };
        }


        /// <summary>
        /// Each overload chains to the parameterless constructor, so any option it does not set
        /// keeps its default.
        /// </summary>
        public CSVRecordsEqualityComparer(bool caseSensitive) : this()
        {
            this.CaseSensitive = caseSensitive;            
        }

        public CSVRecordsEqualityComparer(bool caseSensitive, bool ignoreWhiteSpaceDifferences) : this()
        {
            this.CaseSensitive = caseSensitive;
            AutoAppend = true;
            this.IgnoreWhiteSpaceDifferences = ignoreWhiteSpaceDifferences;
        }

        public CSVRecordsEqualityComparer(bool caseSensitive, bool ignoreWhiteSpaceDifferences, bool autoAppend) : this()
        {
            this.CaseSensitive = caseSensitive;
            this.AutoAppend = autoAppend;
            this.IgnoreWhiteSpaceDifferences = ignoreWhiteSpaceDifferences;            
        }
    }
}
