/*
 * Runs one analysis from start to finish. It selects the environment to get a report, loads and
 * runs every probe against it, then loads and runs any post-processors, and finally attaches the
 * log files. It returns null when environment selection throws or yields null, after logging the
 * error. Failures inside probes and post-processors are gathered by their loaders and only logged
 * here, so the run goes on. Verbose output lists each loaded probe and post-processor by name.
 */
using System;
using System.Collections.Generic;
using Brironix.ERPAnalyser.Schema;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Startup;

namespace Brironix.ERPAnalyser.CLI
{
    public static class ErpAnalyserRunner
    {
        public static ReportAnalysis Run(Options opts, ILogger logger)
        {
            if (!string.IsNullOrEmpty(opts.Environment))
            {
                logger.Log($"Running Analyser against Environment {opts.Environment}");
            }

            ReportAnalysis analysis = null;

            try
            {
                // The site ID goes in as text. If this throws, analysis stays null and the run
                // ends just below.
                analysis = Startup.Startup.SelectEnvironment(opts.Environment, opts.SiteId.ToString(), opts.productionEnvironment, opts.DocLinkConnectionString);
            }
            catch (Exception ex)
            {
                logger.LogInformation($"Error Occurred {ex.ToString()})", ex);
            }

            if (analysis == null)
            {
                return null;
            }

            ProbeLoader probes = new ProbeLoader(logger);
            probes.LoadProbes();

            if (opts.Verbose)
            {
                logger.Log("Analyser Probes Loaded");

                foreach (ProbeBase probe in probes.LoadedProbes)
                {
                    logger.Log($"\t {probe.ProbeName}");
                }
            }

            if (opts.Verbose)
            {
                logger.Log("Starting All Probes");
            }
            probes.RunAllProbes(analysis);

            // Each pair is logged through KeyValuePair.ToString, which puts the key and the
            // exception text together in brackets.
            foreach (KeyValuePair<string, Exception> ex in probes.GetExceptions())
            {
                logger.Log($"Error Occured {ex.ToString()})\n\n");
            }

            logger.Log("Probes Finished");

            PostProcessorLoader postProcessors = new PostProcessorLoader(logger);
            postProcessors.LoadPostProcessors();

            // When no post-processors are found, this whole stage is skipped, including its
            // finished message.
            if (postProcessors.AvailablePostProcessors > 0)
            {
                if (opts.Verbose)
                {
                    logger.Log("Analyser Post Processors Loaded");

                    foreach (PostProcessorBase postProcessor in postProcessors.LoadedPostProcessors)
                    {
                        logger.Log($"\t {postProcessor.Name}");
                    }
                }

                if (opts.Verbose)
                {
                    logger.Log("Starting All Post Processors");
                }
                postProcessors.RunAllPostProcessors(analysis);

                foreach (KeyValuePair<string, Exception> ex in postProcessors.GetExceptions())
                {
                    logger.Log($"Error Occured {ex.ToString()})\n\n");
                }

                logger.Log("Post Processors Finished");
            }

            // This is reached whether or not any post-processors were found.
            Utils.AddLogFilesToAnalysis(analysis);

            return analysis;
        }
    }
}
