using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Brironix.ERPAnalyser.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Brironix.ERPAnalyser.Core
{
    public static class Utils
    {
        /// <summary>
        /// Writes out the queued log entries, then attaches each file of the run's log folder to
        /// the report.
        /// </summary>
        public static void AddLogFilesToAnalysis(ReportAnalysis analysis)
        {
            Settings.Current.LogFileWriter.WriteQueuedEntries();

            foreach (string logFile in Directory.GetFiles(Settings.Current.LogDirectory))
            {
                var asset = new FileAsset();
                asset.SetLocalFilePath(logFile, CloudFolderCategoryType.Logs, "");
                analysis.Other.Add(asset);
            }
        }

        /// <summary>
        /// Walks the properties, in declaration order, and the lists of the given object and
        /// returns every T that it holds, in the order met.
        /// </summary>
        public static IList<T> FindAllInstancesOf<T>(this object root)
        {
            var found = new List<T>();
            AddInstancesOf(root, found);
            return found;
        }

        private static void AddInstancesOf<T>(object value, List<T> found)
        {
            if (value is T instance)
            {
                found.Add(instance);
            }
            else if (value is IEnumerable items && !(value is string))
            {
                foreach (object item in items)
                {
                    AddInstancesOf(item, found);
                }
            }
            else if (value != null && !(value is string) && !value.GetType().IsValueType)
            {
                foreach (PropertyInfo property in value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.MetadataToken))
                {
                    AddInstancesOf(property.GetValue(value), found);
                }
            }
        }

        public static string ToIndentedJson(this object value, IContractResolver contractResolver)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings { Formatting = Formatting.Indented, ContractResolver = contractResolver });
        }

        /// <summary>
        /// Records the exception's stack trace in it, so that it is kept when the exception is
        /// thrown again.
        /// </summary>
        public static void PreserveStackTrace(this Exception exception)
        {
            try
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
            catch (Exception)
            {
            }
        }
    }
}
