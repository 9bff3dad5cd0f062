/*
 * A post-processor is a plug-in with a Name and a Run step over the analysis. PostProcessorLoader
 * binds these two members to the generic loader, so a post-processor that throws is recorded under
 * its Name and the rest still run. LoadPostProcessors must come before RunAllPostProcessors.
 */
using System.Collections.Generic;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// A plug-in that works on the probes' results once all probes have run.
    /// </summary>
    public abstract class PostProcessorBase
    {
        public abstract string Name { get; }

        public abstract void Run(ReportAnalysis analysis);
    }

    public class PostProcessorLoader : PluginLoader<PostProcessorBase>
    {
        public PostProcessorLoader(ILogger logger) : base(logger, postProcessor => postProcessor.Name, (postProcessor, analysis) => postProcessor.Run(analysis))
        {
        }

        public int AvailablePostProcessors
        {
            get { return Plugins.Count; }
        }

        public IList<PostProcessorBase> LoadedPostProcessors
        {
            get { return Plugins; }
        }

        public void LoadPostProcessors()
        {
            Load();
        }

        public void RunAllPostProcessors(ReportAnalysis analysis)
        {
            RunAll(analysis);
        }
    }
}
