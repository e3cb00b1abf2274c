/*
 * Extends the ordered table walk with overloads that also hand out, and pass to the actions, two
 * lookup delegates: one from a loader to its extractor tables, and one from an extractor to its
 * loader tables. Every overload funnels into the last one. Unwanted out values are filled with
 * discards, and two-argument actions are wrapped as three-argument ones that ignore the delegates.
 * That core builds case-insensitive keyed lookups and runs the ordered action over loaders sorted
 * by numeric LoadOrder. Then, only if that returned true, it runs the unordered action over
 * loaders whose LoadOrder is "-1".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torsatra.Common.DTO
{
    public static class ConfigTableHelperAdv
    {
        /// <summary>
        /// 依照Loader的順序來操作一件事
        /// </summary>    
        public static bool OrderedTableAction(IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder)
        {
            // The typed discards select the ILookup overload. Plain discards would be ambiguous
            // with the overload that outputs the two delegate types.
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables, actionByOrder, actionNoOrder,
                out ILookup<string, TaskExtractorConfigTable> _, out ILookup<string, TaskLoaderConfigTable> _);
        }

        /// <summary>
        /// Returns the raw lookups, keyed by upper-cased TableType plus Name or BaseName, and
        /// discards the delegates.
        /// </summary>
        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder,
            out ILookup<string, TaskExtractorConfigTable> extractorConfigTableLookup,
            out ILookup<string, TaskLoaderConfigTable> loaderConfigTableLookup)
        {
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables, actionByOrder, actionNoOrder,
                out LookupExtractorTable _, out LookupLoaderTable _,
                out extractorConfigTableLookup, out loaderConfigTableLookup);
        }

        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder,
            out LookupExtractorTable lookupTaskExtractorConfigTable, out LookupLoaderTable lookupTaskLoaderConfigTable)
        {
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables, actionByOrder, actionNoOrder,
                out lookupTaskExtractorConfigTable, out lookupTaskLoaderConfigTable,
                out _, out _);
        }

        /// <summary>
        /// Adapts two-argument actions to the three-argument form by ignoring the delegates, so
        /// both families of overloads share one implementation.
        /// </summary>
        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder,
            out LookupExtractorTable lookupTaskExtractorConfigTable, out LookupLoaderTable lookupTaskLoaderConfigTable,
            out ILookup<string, TaskExtractorConfigTable> extractorConfigTableLookup,
            out ILookup<string, TaskLoaderConfigTable> loaderConfigTableLookup)
        {
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables,
                (tables, lookupExtractorTable, lookupLoaderTable) => actionByOrder(tables),
                (tables, lookupExtractorTable, lookupLoaderTable) => actionNoOrder(tables),
                out lookupTaskExtractorConfigTable, out lookupTaskLoaderConfigTable,
                out extractorConfigTableLookup, out loaderConfigTableLookup);
        }

        /// <summary>
        /// For callers that only need the delegates inside the actions; all four out values are
        /// discarded.
        /// </summary>
        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, LookupExtractorTable, LookupLoaderTable, bool> actionByOrder,
            Func<IEnumerable<TaskExtractorConfigTable>, LookupExtractorTable, LookupLoaderTable, bool> actionNoOrder)
        {
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables, actionByOrder, actionNoOrder,
                out _, out _, out _, out _);
        }
        
        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, LookupExtractorTable, LookupLoaderTable, bool> actionByOrder,
            Func<IEnumerable<TaskExtractorConfigTable>, LookupExtractorTable, LookupLoaderTable, bool> actionNoOrder,
            out LookupExtractorTable lookupTaskExtractorConfigTable, out LookupLoaderTable lookupTaskLoaderConfigTable,
            out ILookup<string, TaskExtractorConfigTable> extractorConfigTableLookup,
            out ILookup<string, TaskLoaderConfigTable> loaderConfigTableLookup)
        {
            extractorConfigTableLookup =
                extractorConfigTables.ToLookup(t => t.TableType.ToUpper() + t.Name.ToUpper());
            loaderConfigTableLookup = taskLoaderConfigTables.ToLookup(t => t.TableType.ToUpper() + t.BaseName.ToUpper());

            var extractorConfigTableLookupRef = extractorConfigTableLookup;
            var loaderConfigTableLookupRef = loaderConfigTableLookup;

            // Maps an extractor to the loaders whose TableType and BaseName match its TableType
            // and Name, ignoring case. An unmatched key yields an empty sequence, because an
            // ILookup returns empty for missing keys.
            lookupTaskLoaderConfigTable = t => loaderConfigTableLookupRef[t.TableType.ToUpper() + t.Name.ToUpper()];
            // Local copies let the lambdas below use values that are out parameters, which C#
            // lambdas cannot capture.
            var lookupTaskLoaderConfigTableRef = lookupTaskLoaderConfigTable;

            // The reverse mapping: a loader to the extractors whose TableType and Name match its
            // TableType and BaseName.
            lookupTaskExtractorConfigTable = t => extractorConfigTableLookupRef[t.TableType.ToUpper() + t.BaseName.ToUpper()];
            var lookupTaskExtractorConfigTableRef = lookupTaskExtractorConfigTable;

            // This is lazy. An extractor sharing its key with another yields each matching loader
            // once per such extractor, so duplicates multiply.
            var loaders = extractorConfigTables.SelectMany(t => lookupTaskLoaderConfigTableRef(t));

            // Example: LoadOrder values "3", "-1", "1" give the ordered sequence 1, 3, while "-1"
            // goes to the unordered pass. int.Parse runs during enumeration, so a non-numeric
            // value throws from inside the action.
            var orderedLoaders = loaders.Where(t => t.LoadOrder != "-1").OrderBy(t => int.Parse(t.LoadOrder));

            bool r = actionByOrder(orderedLoaders
                .SelectMany(t => lookupTaskExtractorConfigTableRef(t)), lookupTaskExtractorConfigTable, lookupTaskLoaderConfigTable);

            // A false result stops here, and the unordered action never runs.
            if (!r) return false;

            var noOrderLoaders = loaders.Where(t => t.LoadOrder == "-1");

            r = actionNoOrder(noOrderLoaders
                .SelectMany(t => lookupTaskExtractorConfigTableRef(t)), lookupTaskExtractorConfigTable, lookupTaskLoaderConfigTable);

            if (!r) return false;
            return true;
        }
        
        /// <summary>
        /// Delegate types handed to the three-argument actions, so they can follow links between
        /// tables without rebuilding the lookups.
        /// </summary>
        public delegate IEnumerable<TaskExtractorConfigTable>
            LookupExtractorTable(TaskLoaderConfigTable loaderTable);

        public delegate IEnumerable<TaskLoaderConfigTable> LookupLoaderTable(TaskExtractorConfigTable extractorTable);
    }
}
