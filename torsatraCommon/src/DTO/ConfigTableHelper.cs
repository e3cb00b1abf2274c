/*
 * Runs two caller-supplied actions over extractor config tables, grouped by the loader tables that
 * match them. Extractors and loaders are matched on an upper-cased key of TableType followed by
 * Name (extractor) or BaseName (loader). Matched loaders with a numeric LoadOrder feed the first
 * action in ascending order. Loaders whose LoadOrder is "-1" feed the second action, which runs
 * only if the first returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace torsatra.Common.DTO
{
    public static class ConfigTableHelper
    {
        /// <summary>
        /// 依照Loader的順序來操作一件事
        /// </summary>    
        public static bool OrderedTableAction(IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder)
        {
            // Same as the full overload, but the two lookups it builds are discarded.
            return OrderedTableAction(extractorConfigTables, taskLoaderConfigTables, actionByOrder, actionNoOrder,
                out _, out _);
        }

        public static bool OrderedTableAction(
            IEnumerable<TaskExtractorConfigTable> extractorConfigTables,
            IEnumerable<TaskLoaderConfigTable> taskLoaderConfigTables,
            Func<IEnumerable<TaskExtractorConfigTable>, bool> actionByOrder, Func<IEnumerable<TaskExtractorConfigTable>, bool> actionNoOrder,
            out ILookup<string, TaskExtractorConfigTable> extractorConfigTableLookup,
            out ILookup<string, TaskLoaderConfigTable> loaderConfigTableLookup)
        {
            extractorConfigTableLookup =
                extractorConfigTables.ToLookup(t => t.TableType.ToUpper() + t.Name.ToUpper());
            loaderConfigTableLookup = taskLoaderConfigTables.ToLookup(t => t.TableType.ToUpper() + t.BaseName.ToUpper());

            // These copies exist because C# lambdas cannot capture out parameters.
            var extractorConfigTableLookupRef = extractorConfigTableLookup;
            var loaderConfigTableLookupRef = loaderConfigTableLookup;

            // This is lazy. Each extractor contributes every loader with its key, so two
            // extractors sharing a key yield each such loader twice.
            var loaders = extractorConfigTables.SelectMany(t => loaderConfigTableLookupRef[t.TableType.ToUpper() + t.Name.ToUpper()]);

            // int.Parse runs only when an action enumerates this sequence, so a non-numeric
            // LoadOrder throws inside the action. OrderBy is stable, so equal orders keep input
            // order.
            var orderedLoaders = loaders.Where(t => t.LoadOrder != "-1").OrderBy(t => int.Parse(t.LoadOrder));

            bool r = actionByOrder(orderedLoaders
                .SelectMany(t => extractorConfigTableLookupRef[t.TableType.ToUpper() + t.BaseName.ToUpper()]));
            
            if (!r) return false;

            var noOrderLoaders = loaders.Where(t => t.LoadOrder == "-1");

            r = actionNoOrder(noOrderLoaders
                .SelectMany(t => extractorConfigTableLookupRef[t.TableType.ToUpper() + t.BaseName.ToUpper()]));

            if (!r) return false;
            return true;
        }
    }
}
