/*
 * 005: drops repeated CSV rows, those that differ only by case, spaces or empty trailing fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineRia.FileHandlers;

namespace MineRia.Examples
{
    public static class FileHandlersExample
    {
        public static void Run()
        {
            string csv = "New York,NY\n  new  york ,ny,\nBoston,MA\nBOSTON,MA";
            IList<string>[] rows = csv.Split('\n').Select(line => (IList<string>)line.Split(',')).ToArray();
            foreach (IList<string> row in rows.Distinct(new CSVRecordsEqualityComparer()))
                Console.WriteLine(string.Join(",", row));
        }
    }
}
