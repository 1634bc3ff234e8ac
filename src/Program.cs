/*
 * Collapses small-RNA reads from a FASTA, FASTQ or tab-separated file into a FASTA file whose
 * headers carry a read name and a count, ready for alignment with bowtie. Main walks the arguments
 * and, for each input flag, passes the argument after it as a path to one converter on a new
 * Program instance. The FASTA and FASTQ converters count identical sequences in the static
 * data_hash and name them through the static sequence_to_read. Several inputs in one run therefore
 * add to the same tables, and each later output holds every sequence seen so far. The
 * tab-separated converter writes each line straight out and leaves both tables alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ConsoleApplication1
{
    class Program
    {

        /// <summary>
        /// Incremented by checkfasta2 for each FASTA input whose first line has no '&gt;';
        /// processing goes on regardless.
        /// </summary>
        public static int error = 0;
        public static string filename = "";
        public static string input_file = null;
        public static string out_file = null;
        public static string selected_item = null;
        /// <summary>
        /// Maps each distinct sequence to its read name, shared by every Program instance for the
        /// whole run.
        /// </summary>
        public static Dictionary<string, string> sequence_to_read = new Dictionary<string, string>();
        /// <summary>
        /// Maps each distinct sequence to how often it has been read so far in the run; its Count
        /// also sets the next new read number.
        /// </summary>
        public static Dictionary<string, int> data_hash = new Dictionary<string, int>();
        /// <summary>
        /// Megabyte total that the progress reporters compare against; processtsv computes its own
        /// local of the same name instead.
        /// </summary>
        public static long TMB = 0;

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                string usage = "usage: prepare_inputC.exe <Input parameters> <Modification type> <Options>\n<Input parameters>\n-fa        path to sRNA file (fasta format) \n                 or                         \n-fq        path to sRNA file (fastq format) \n                 or                         \n-t         path to tab separated read file \nWarning: reads will not be filtered or trimmed on the basis of quality.\nExample1 : prepare_inputC.exe -fa sRNA.fa \nExample2 : prepare_inputC.exe -fq sRNA.fq \n";
                Console.WriteLine(usage);
            }
            else
            {
                // Flags may repeat and combine. A flag's path comes from the next argument, and
                // that argument is then also tested as a flag, matching none unless it is one.
                for (int iargs = 0; iargs < args.Length; iargs++)
                {
                    string arg = args[iargs];
                    // -h prints usage, and the loop carries on with the arguments after it.
                    if (arg.Equals("-h"))
                    {
                        string usage = "usage: prepare_inputC.exe <Input parameters> <Modification type> <Options>\n<Input parameters>\n-fa        path to sRNA file (fasta format) \n                 or                         \n-fq        path to sRNA file (fastq format) \n                 or                         \n-t         path to tab separated read file \nWarning: reads will not be filtered or trimmed on the basis of quality.\nExample1 : prepare_inputC.exe -fa sRNA.fa \nExample2 : prepare_inputC.exe -fq sRNA.fq \n";
                        Console.WriteLine(usage);
                    }

                    if (arg.Equals("-fa"))
                    {
                        filename = args[iargs + 1];
                        // A fresh instance per flag still shares the static tables, so "-fa a.fa
                        // -fq b.fq" writes b's output with counts from both files.
                        Program pobj = new Program();
                        // checkfasta2 ends the process when the file is missing; a failed format
                        // check only prints an error, and processfasta still runs.
                        pobj.checkfasta2(filename);
                        pobj.processfasta(filename);
                    }
                    if (arg.Equals("-fq"))
                    {
                        filename = args[iargs + 1];
                        Program pobj = new Program();
                        pobj.processfastq(filename);
                    }

                    if (arg.Equals("-t"))
                    {
                        filename = args[iargs + 1];
                        Program pobj = new Program();
                        pobj.processtsv(filename);
                    }
                }
            }
        }
        /// <summary>
        /// Checks the first line for a '&gt;' and reports the result; if the file does not exist it
        /// exits with code 0 before any conversion.
        /// </summary>
        public void checkfasta2(string filename)
        {
            if (File.Exists(filename))
            {
                // The check below looks only for a '>' anywhere in the first line.
                StreamReader sr = new StreamReader(filename);
                Regex check = new Regex(">");
                string line = sr.ReadLine();
                sr.Close();
                Match match = check.Match(line);
                if (!match.Success)
                {
                    error++;
                    Console.WriteLine("Error in fasta file " + filename + " : It do not looks like fasta file !!!");
                }
                else
                {
                    Console.WriteLine("miRNA fasta file " + filename + " uploaded succesfully !!!");
                }
            }
            else
            {
                Console.WriteLine("miRNA fasta file " + filename + " not found !!!");
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Reads one character at a time, gathering each record's text from just after its '&gt;'
        /// up to the next '&gt;' or the end of the stream, then counts the record's second line as
        /// its sequence. For "&gt;s1\nACGT\n&gt;s2\nACGT\n" both records add to ACGT, which is
        /// written as "&gt;read1_x2".
        /// </summary>
        private void processfasta(string input_file)
        {
            // The output goes to the working directory, named after the input without its folder
            // or extension.
            string out_file = Path.GetFileNameWithoutExtension(input_file);
            StreamReader fr = new StreamReader(input_file);
            int start = 0;
            string data = null;
            while (true)
            {
                char c = Convert.ToChar(fr.Read());
                // The end of the stream closes the last record too. The character just read at
                // that point is appended first, so a file with no final newline keeps its last
                // base.
                if (c == '>' || fr.EndOfStream)
                {
                    if (c != '>')
                        data += c;
                    if (start == 1)
                    {
                        // Only the line after the header is taken, so a sequence wrapped over
                        // several lines keeps just its first line; Trim strips a trailing carriage
                        // return.
                        string[] tmp = data.Split('\n');
                        string name = tmp[0].Trim().Replace("_x", string.Empty);
                        string seq = tmp[1].Trim();
                        if (data_hash.ContainsKey(seq))
                            data_hash[seq] = data_hash[seq] + 1;
                        else
                            data_hash[seq] = 1;
                        // Names the sequence in the run's shared name table, so a later FASTQ
                        // input of the same run can name it too.
                        sequence_to_read.TryAdd(seq, "read" + data_hash.Count);
                        data = null;
                    }
                    start = 1;
                }
                else
                {
                    data += c;
                    // Each character before the first '>' prints this error, and that text stays
                    // in data, becoming the start of the first record's text.
                    if (start == 0)
                        Console.WriteLine("Error: fasta header missing in input file \n");

                }
                if (fr.EndOfStream)
                    break;
            }
            fr.Close();
            // output file
            StreamWriter fw = new StreamWriter(out_file + "_processed.fa");
            // Read numbers here restart at 1 and follow the dictionary's enumeration order, and
            // every sequence in data_hash is written, including those from earlier inputs of the
            // run.
            int i = 1;
            foreach (var key in data_hash.Keys)
            {
                fw.WriteLine(">read" + i + "_x" + data_hash[key]);
                fw.WriteLine(key);
                i++;
            }
            fw.Close();
            Console.WriteLine("\nFasta file converted successfully as " + out_file + "_processed.fa.\nAlign these reads to its reference genome or premiRNAs using bowtie\n# bowtie [options] -a -v 0 -f index/file_name > alignment_output.aln \nEnjoy!!! :)");

        }
        /// <summary>
        /// Prints a megabyte progress line, or "Finalizing" once the value passed in equals the
        /// static TMB.
        /// </summary>
        private void ReportProgress(int percent)
        {
            if (percent == TMB)
            {
                Console.WriteLine("Finalizing !!!");
            }
            else
            {
                Console.WriteLine("Processed " + percent + " MB out of " + TMB + " MB");
            }
        }

        /// <summary>
        /// Counts the sequences of four-line FASTQ records and writes them as a collapsed FASTA
        /// file named after the input with "_Converted.fa".
        /// </summary>
        private void processfastq(string input_file)
        {
            StreamReader fr = new StreamReader(input_file);
            string out_file = Path.GetFileNameWithoutExtension(input_file) + "_Converted.fa";
            int start = 1, no = data_hash.Count + 1, j = 0;
            string data = null;
            while (true)
            {
                string line = fr.ReadLine();
                if (start == 2 && j == 0)
                {
                    start = 0;
                    j++;
                    data = line.Trim();
                    if (data_hash.ContainsKey(data))
                        data_hash[data] = data_hash[data] + 1;
                    else
                    {
                        data_hash.Add(data, 1);
                        // The read name is fixed when a sequence is first seen in the run, going on
                        // from the sequences that earlier inputs already hold. Output names
                        // therefore follow first appearance, e.g. read1 is the first distinct
                        // sequence.
                        sequence_to_read.Add(data, "read" + no);
                        no++;
                    }
                }
                else
                {
                    if (start == 4)
                    {
                        start = 0;
                        data = line.Trim();
                        if (data_hash.ContainsKey(data))
                            data_hash[data] = data_hash[data] + 1;
                        else
                        {
                            data_hash.Add(data, 1);
                            sequence_to_read.Add(data, "read" + no);
                            no++;
                        }
                    }
                }
                start++;
                if (fr.EndOfStream)
                    break;
            }
            fr.Close();
            // output file
            StreamWriter fw = new StreamWriter(out_file);
            // Headers use the name fixed when the sequence was first seen, not a fresh counter.
            foreach (var key in data_hash.Keys)
            {
                fw.WriteLine(">" + sequence_to_read[key] + "_x" + data_hash[key]);
                fw.WriteLine(key);
            }
            fw.Close();
            Console.WriteLine("\nFastq file converted successfully as " + out_file + ".\nAlign these reads to its reference genome or premiRNAs using bowtie\n# bowtie [options] -a -v 0 -f index/file_name > alignment_output.aln \nEnjoy!!! :)");
        }

        /// <summary>
        /// Reports the same way as ReportProgress, against the same static TMB.
        /// </summary>
        private void ReportProgressFQ(int percent)
        {
            if (percent == TMB)
            {
                Console.WriteLine("Finalizing !!!");
            }
            else
            {
                Console.WriteLine("Processed " + percent + " MB out of " + TMB + " MB");
            }
        }

        /// <summary>
        /// Turns each tab-separated line into a FASTA record without merging duplicates: the first
        /// column becomes the sequence and the second is copied in as the count.
        /// </summary>
        private void processtsv(string input_file)
        {
            if (File.Exists(input_file))
            {
                string out_file = Path.GetFileNameWithoutExtension(input_file)+"_Converted.fa";
                StreamReader fr = new StreamReader(input_file);
                int no = 1;
                StreamWriter fw = new StreamWriter(out_file);
                // n adds up the encoded byte length of each line, newlines excluded, starting from
                // 1; TMB below holds the whole megabytes of that sum.
                long n = 1;
                do
                {
                    // The do-while reads at least once, so an empty file gives one empty line,
                    // which is skipped and leaves an empty output file.
                    string line = fr.ReadLine() ?? "";
                    n = n+fr.CurrentEncoding.GetByteCount(line);
                    int TMB = (int)(n / 1024 / 1024);
                    string[] parts = line.Split('\t');
                    // parts[1] is copied as text into the header, e.g. "ACGT\t25" as line 4 gives
                    // ">read4_x25". A line without a tab, such as a blank line, is skipped.
                    if (parts.Length < 2)
                        continue;
                    fw.WriteLine(">read"+no+"_x"+parts[1]);
                    fw.WriteLine(parts[0]);
                    no++;
                } while (!fr.EndOfStream);
                fw.Close();
                fr.Close();
                Console.WriteLine("\nFasta file generated successfully as "+out_file+"\nAlign these reads to its reference genome or premiRNAs using bowtie\n# bowtie [options] -a -v 0 -f index/file_name > alignment_output.aln \nEnjoy!!! :)");
            }
            else
            {
                // A missing file only prints this message; unlike checkfasta2, the process keeps
                // going with any later arguments.
                Console.WriteLine("Unable to locate tsv file: " + input_file);
            }
        }
    }
}
