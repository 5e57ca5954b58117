/*
 * Checks CSVRecordsEqualityComparer, which compares CSV rows given as lists of fields. By default,
 * rows that differ only by letter case, whitespace runs and edges, or empty trailing fields count
 * as equal and get equal hash codes, so hashing collections agree with Equals. Each constructor
 * flag and the WhiteSpaces set switches one of these relaxations.
 */
using System.Collections.Generic;
using System.Linq;
using MineRia.FileHandlers;
using Xunit;

namespace MineRia.Tests
{
    public class FileHandlersTests
    {
        /// <summary>
        /// The second row differs from the first by case, tabs, edge spaces and an empty third
        /// field; the fourth is an exact copy of the first.
        /// </summary>
        static readonly IList<string>[] Rows =
        {
            new[] { "New York", "NY" },
            new[] { "  new\t\tyork ", "ny", "" },
            new[] { "Boston", "MA" },
            new[] { "New York", "NY" },
        };

        [Fact]
        public void DistinctDropsRowsThatDifferOnlyByCaseSpacesOrPadding()
        {
            CSVRecordsEqualityComparer comparer = new CSVRecordsEqualityComparer();
            // Distinct keeps the first row of each group, in order: rows 0 and 2.
            Assert.Equal(new[] { Rows[0], Rows[2] }, Rows.Distinct(comparer).ToArray());
            Assert.Equal(comparer.GetHashCode(Rows[0]), comparer.GetHashCode(Rows[1]));
            // A hash set built from the four rows ends up with two entries.
            Assert.Equal(2, new HashSet<IList<string>>(Rows, comparer).Count);
        }

        [Fact]
        public void EachOptionMakesItsDifferenceCount()
        {
            IList<string> padded = new[] { "New York", "NY", "" };
            // With the third flag false an empty trailing field makes rows differ, with it true it
            // is ignored; a non-empty extra field differs either way.
            Assert.False(new CSVRecordsEqualityComparer(false, true, false).Equals(Rows[0], padded));
            Assert.True(new CSVRecordsEqualityComparer(false, true, true).Equals(Rows[0], padded));
            Assert.False(new CSVRecordsEqualityComparer(false, true, true).Equals(Rows[0], new[] { "New York", "NY", "x" }));
            // The first flag set makes case count, and the second flag cleared makes a doubled
            // space count.
            Assert.False(new CSVRecordsEqualityComparer(true).Equals(Rows[0], new[] { "New York", "ny" }));
            Assert.False(new CSVRecordsEqualityComparer(false, false).Equals(Rows[0], new[] { "New  York", "NY" }));

            CSVRecordsEqualityComparer custom = new CSVRecordsEqualityComparer { WhiteSpaces = new[] { '_', ']', '-' } };
            // With '_', ']' and '-' as whitespace, those at the edges are dropped and the middle
            // run matches the single space of "New York".
            Assert.True(custom.Equals(new[] { "New York" }, new[] { "_New-_]York]" }));
            Assert.Equal(custom.GetHashCode(new[] { "New York" }), custom.GetHashCode(new[] { "_New-_]York]" }));
            // With an empty set no character counts as whitespace, so the doubled space makes the
            // rows differ.
            CSVRecordsEqualityComparer none = new CSVRecordsEqualityComparer { WhiteSpaces = new char[0] };
            Assert.False(none.Equals(Rows[0], new[] { "New  York", "NY" }));
        }
    }
}
