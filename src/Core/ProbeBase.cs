/*
 * A probe is a plug-in named by ProbeName that adds its findings to the analysis. ProbeLoader
 * binds ProbeName and Run to the generic loader, so a failing probe is recorded under its name
 * while the next still runs. LoadedProbes is the loader's own list.
 */
using System.Collections.Generic;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// A plug-in that examines the environment and adds what it finds to the analysis.
    /// </summary>
    public abstract class ProbeBase
    {
        public abstract string ProbeName { get; }

        public abstract void Run(ReportAnalysis analysis);
    }

    public class ProbeLoader : PluginLoader<ProbeBase>
    {
        public ProbeLoader(ILogger logger) : base(logger, probe => probe.ProbeName, (probe, analysis) => probe.Run(analysis))
        {
        }

        public IList<ProbeBase> LoadedProbes
        {
            get { return Plugins; }
        }

        public void LoadProbes()
        {
            Load();
        }

        public void RunAllProbes(ReportAnalysis analysis)
        {
            RunAll(analysis);
        }
    }
}
