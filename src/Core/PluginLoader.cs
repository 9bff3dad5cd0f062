/*
 * Finds plug-ins by reflection and runs them one after another, keeping each failure rather than
 * stopping. A subclass supplies two delegates, one that names a plug-in and one that runs it on a
 * ReportAnalysis, and must call Load before RunAll, since RunAll over an empty list does nothing.
 * Each Load call adds to Plugins again, and exceptions build up across RunAll calls until
 * GetExceptions returns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// Creates one instance of each concrete subclass of T found in the assemblies of the
    /// program's own folder, and runs each on the analysis, keeping its exception so that the rest
    /// still run.
    /// </summary>
    public abstract class PluginLoader<T>
    {
        private readonly ILogger _logger;
        private readonly Func<T, string> _nameOf;
        private readonly Action<T, ReportAnalysis> _run;
        private readonly List<KeyValuePair<string, Exception>> _exceptions = new List<KeyValuePair<string, Exception>>();

        protected PluginLoader(ILogger logger, Func<T, string> nameOf, Action<T, ReportAnalysis> run)
        {
            _logger = logger;
            _nameOf = nameOf;
            _run = run;
        }

        protected List<T> Plugins { get; } = new List<T>();

        protected void Load()
        {
            foreach (string assemblyPath in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    // A type without a public parameterless constructor throws here, which skips
                    // the rest of that assembly's types while those already created stay in
                    // Plugins.
                    foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
                    {
                        if (typeof(T).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            Plugins.Add((T)Activator.CreateInstance(type));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning($"Skipped {assemblyPath}: {ex.Message}", ex);
                }
            }
        }

        protected void RunAll(ReportAnalysis analysis)
        {
            foreach (T plugin in Plugins)
            {
                try
                {
                    _run(plugin, analysis);
                }
                catch (Exception ex)
                {
                    // Keyed by the plug-in's own name, so two failing plug-ins with one name give
                    // two entries.
                    _exceptions.Add(new KeyValuePair<string, Exception>(_nameOf(plugin), ex));
                }
            }
        }

        public IList<KeyValuePair<string, Exception>> GetExceptions()
        {
            return _exceptions;
        }
    }
}
