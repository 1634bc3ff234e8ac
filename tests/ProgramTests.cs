/*
 * Runs the built prepare_inputC program as a child process and checks what it prints and the files
 * it writes. Run starts it through dotnet inside the folder held in dir, so relative input names
 * and output files resolve there. Write and Read use that same folder, so each test calls Write,
 * then Run, then Read.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ConsoleApplication1.Tests
{
    // Each test starts the built program in a fresh folder: Program keeps its counts in static
    // fields for a whole run and calls Environment.Exit on a missing FASTA file.
    public class ProgramTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("prepare_inputC").FullName;

        private string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "prepare_inputC.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            // Output is read to the end before waiting, so a full pipe cannot stall the child
            // while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Every case must end with exit code 0, including those that print error messages.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private void Write(string name, string text) => File.WriteAllText(Path.Combine(dir, name), text);

        private string[] Read(string name) => File.ReadAllLines(Path.Combine(dir, name));

        [Fact]
        public void NoArgumentsAndHelpPrintUsage()
        {
            foreach (string output in new[] { Run(), Run("-h") })
            {
                Assert.Contains("usage: prepare_inputC.exe", output);
                Assert.Contains("-fa ", output);
                Assert.Contains("-fq ", output);
                Assert.Contains("-t ", output);
            }
        }

        [Fact]
        public void FastaIsCollapsedInFirstSeenOrderAndKeepsTheLastBase()
        {
            // The header's _x5 is not used, since the two ACGT records give x2. The last record
            // has no trailing newline, yet TTAA is kept.
            Write("sRNA.fa", ">a_x5\nACGT\n>b\nGGCC\n>c\nACGT\n>d\nTTAA");
            Assert.Contains("miRNA fasta file sRNA.fa uploaded succesfully !!!", Run("-fa", "sRNA.fa"));
            Assert.Equal(new[] { ">read1_x2", "ACGT", ">read2_x1", "GGCC", ">read3_x1", "TTAA" }, Read("sRNA_processed.fa"));
        }

        [Fact]
        public void FastaErrorsAreReported()
        {
            Assert.Contains("miRNA fasta file missing.fa not found !!!", Run("-fa", "missing.fa"));
            // A missing input leaves the folder empty, so no output file is written.
            Assert.Empty(Directory.GetFiles(dir));

            Write("plain.fa", "ACGT\n");
            Assert.Contains("Error in fasta file plain.fa : It do not looks like fasta file !!!", Run("-fa", "plain.fa"));
        }

        [Fact]
        public void FastqIsCollapsedWithNamesByFirstAppearance()
        {
            Write("sRNA.fq", "@r1\nGGCC\n+\nIIII\n@r2\nACGT\n+\nIIII\n@r3\nACGT\n+\nIIII\n");
            Assert.Contains("Fastq file converted successfully as sRNA_Converted.fa.", Run("-fq", "sRNA.fq"));
            // GGCC appears first, so it becomes read1 even though ACGT has the higher count.
            Assert.Equal(new[] { ">read1_x1", "GGCC", ">read2_x2", "ACGT" }, Read("sRNA_Converted.fa"));
        }

        [Fact]
        public void TsvRowsBecomeRecordsWithoutCollapsing()
        {
            Write("reads.tsv", "ACGT\t5\nGGCC\t2\nACGT\t3\n");
            Assert.Contains("Fasta file generated successfully as reads_Converted.fa", Run("-t", "reads.tsv"));
            // Each row keeps its own count from the second column, and the repeated ACGT stays a
            // separate record.
            Assert.Equal(new[] { ">read1_x5", "ACGT", ">read2_x2", "GGCC", ">read3_x3", "ACGT" }, Read("reads_Converted.fa"));

            Assert.Contains("Unable to locate tsv file: missing.tsv", Run("-t", "missing.tsv"));
        }

        [Fact]
        public void SeveralFlagsAddTheirCounts()
        {
            Write("sRNA.fa", ">a\nACGT\n>b\nGGCC\n>c\nACGT\n");
            Run("-fa", "sRNA.fa", "-fa", "sRNA.fa");
            // Reading the same file twice doubles each count: ACGT 2+2=4, GGCC 1+1=2.
            Assert.Equal(new[] { ">read1_x4", "ACGT", ">read2_x2", "GGCC" }, Read("sRNA_processed.fa"));

            Write("sRNA.fq", "@r1\nTTTT\n+\nIIII\n@r2\nACGT\n+\nIIII\n");
            Run("-fa", "sRNA.fa", "-fq", "sRNA.fq");
            // This is a fresh process, so the earlier totals are gone: ACGT is 2 from the FASTA
            // plus 1 from the FASTQ. FASTA sequences come first, so TTTT ends up last.
            Assert.Equal(new[] { ">read1_x3", "ACGT", ">read2_x1", "GGCC", ">read3_x1", "TTTT" }, Read("sRNA_Converted.fa"));
        }
    }
}
