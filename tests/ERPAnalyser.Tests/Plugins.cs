using System;
using Brironix.ERPAnalyser.Core;
using Brironix.ERPAnalyser.Schema;

namespace Brironix.ERPAnalyser.Tests
{
    // Plug-ins that ProgramRun places beside the program when a test asks for them. The throwing
    // probe comes first, so that the company probe shows that the others still run.
    public class ThrowingProbe : ProbeBase
    {
        public override string ProbeName
        {
            get { return "Throwing probe"; }
        }

        public override void Run(ReportAnalysis analysis)
        {
            throw new InvalidOperationException("probe failed");
        }
    }

    public class CompanyProbe : ProbeBase
    {
        public override string ProbeName
        {
            get { return "Company probe"; }
        }

        public override void Run(ReportAnalysis analysis)
        {
            analysis.Companies.Add(analysis.Environment.Name + " company");
        }
    }

    public class CountingPostProcessor : PostProcessorBase
    {
        public override string Name
        {
            get { return "Counting post-processor"; }
        }

        public override void Run(ReportAnalysis analysis)
        {
            analysis.Licenses.Add($"{analysis.Companies.Count} companies");
        }
    }
}
