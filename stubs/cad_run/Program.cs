// Stand-in for the CAD translator launcher (cad_run.cmd) that the CADverter module runs. It converts
// nothing: it takes the launcher's command line, copies the input file to the output file (the PSO
// structure writer writes a one-part structure file instead), reports its steps in the progress
// file, stops when the kill file appears, and exits with the result code.
//
//   cad_run <translator> -i <in> -o <out> confirm <activityID> [-c <config>] [options]
//           [search_path <paths>] progress_file <file> [progress_xml]
//
// Exit codes are CADverterResult values: 1 Success, 2 NoEntities (empty input), 6 Startup (bad
// command line), 9 Interrupted (kill file), 11 NoOutput, 12 FailedToOpenFile (missing input).
// The text progress file has one line per report: "INPUT", "CONFIG", "OPTION", "MESSAGE",
// "PROGRESS <percent>", "OUTPUT <result> <file>" and last "RESULT <result>". With progress_xml it
// is an XML document <progress> holding the same reports as elements (<output file result/>,
// <result>). The kill file is the progress file's name plus ".kill". CAD_RUN_STEP_MS sets the pause
// of each of the five steps (100 ms when not set).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace CadRun
{
    internal enum Result
    {
        Success = 1,
        NoEntities = 2,
        Startup = 6,
        Interrupted = 9,
        NoOutput = 11,
        FailedToOpenFile = 12
    }

    internal static class Program
    {
        private const int STEPS = 5;
        private const string PSO_WRITE = "Write_PSO";

        private static int Main(string[] args)
        {
            var run = Translation.Parse(args);
            if (run == null)
            {
                Console.Error.WriteLine("usage: cad_run <translator> -i <in> -o <out> confirm <activityID> [-c <config>] [options] progress_file <file> [progress_xml]");
                return (int)Result.Startup;
            }
            return (int)run.Execute();
        }

        private sealed class Translation
        {
            private string _translator;
            private string _input;
            private string _output;
            private string _activity;
            private string _config;
            private string _progressFile;
            private bool _isXml;
            private readonly List<string> _options = new List<string>();
            private readonly List<string[]> _reports = new List<string[]>();

            public static Translation Parse(string[] args)
            {
                if (args.Length == 0)
                {
                    return null;
                }
                var run = new Translation { _translator = args[0] };
                for (int i = 1; i < args.Length; ++i)
                {
                    string next = i + 1 < args.Length ? args[i + 1] : null;
                    switch (args[i])
                    {
                        case "-i": run._input = next; ++i; break;
                        case "-o": run._output = next; ++i; break;
                        case "confirm": run._activity = next; ++i; break;
                        case "-c": run._config = next; ++i; break;
                        case "progress_file": run._progressFile = next; ++i; break;
                        case "progress_xml": run._isXml = true; break;
                        case "search_path": run._options.Add(args[i] + " " + next); ++i; break;
                        default: run._options.Add(args[i]); break;
                    }
                }
                return run._input == null || run._output == null || run._progressFile == null ? null : run;
            }

            public Result Execute()
            {
                Report("MESSAGE", _translator + " translation, activity " + _activity);
                Report("INPUT", _input);
                if (_config != null)
                {
                    Report("CONFIG", _config);
                }
                foreach (string option in _options)
                {
                    Report("OPTION", option);
                }

                if (!File.Exists(_input))
                {
                    Report("MESSAGE", "Cannot open the input file");
                    return Finish(Result.FailedToOpenFile);
                }

                string killFile = _progressFile + ".kill";
                int pause;
                if (!int.TryParse(Environment.GetEnvironmentVariable("CAD_RUN_STEP_MS"), out pause))
                {
                    pause = 100;
                }
                for (int step = 1; step <= STEPS; ++step)
                {
                    Thread.Sleep(pause);
                    if (File.Exists(killFile))
                    {
                        Report("MESSAGE", "Stopped by the kill file");
                        return Finish(Result.Interrupted);
                    }
                    Report("PROGRESS", (100 * step / STEPS).ToString());
                }

                if (new FileInfo(_input).Length == 0)
                {
                    Report("MESSAGE", "The input file holds nothing to translate");
                    return Finish(Result.NoEntities);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_output)));
                if (_translator == PSO_WRITE && !IsStructureFile(_input))
                {
                    WriteStructure();
                }
                else if (Path.GetFullPath(_input) != Path.GetFullPath(_output))
                {
                    File.Copy(_input, _output, true);
                }

                if (!File.Exists(_output))
                {
                    return Finish(Result.NoOutput);
                }
                Report("OUTPUT", Result.Success + " " + _output);
                return Finish(Result.Success);
            }

            private Result Finish(Result result)
            {
                Report("RESULT", result.ToString());
                return result;
            }

            /// <summary>
            /// Prints the report and writes the whole progress file again, so it can be read at
            /// any time.
            /// </summary>
            private void Report(string name, string value)
            {
                Console.WriteLine(name + " " + value);
                _reports.Add(new[] { name, value });

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_progressFile)));
                if (!_isXml)
                {
                    string line = name + " " + value + Environment.NewLine;
                    if (_reports.Count == 1)
                    {
                        File.WriteAllText(_progressFile, line);
                    }
                    else
                    {
                        File.AppendAllText(_progressFile, line);
                    }
                    return;
                }

                using (var xml = XmlWriter.Create(_progressFile, new XmlWriterSettings { Indent = true }))
                {
                    xml.WriteStartElement("progress");
                    xml.WriteAttributeString("translator", _translator);
                    xml.WriteAttributeString("activity", _activity ?? "");
                    foreach (string[] report in _reports)
                    {
                        switch (report[0])
                        {
                            case "PROGRESS":
                                xml.WriteStartElement("step");
                                xml.WriteAttributeString("percent", report[1]);
                                xml.WriteEndElement();
                                break;
                            case "OUTPUT":
                                int space = report[1].IndexOf(' ');
                                xml.WriteStartElement("output");
                                xml.WriteAttributeString("file", report[1].Substring(space + 1));
                                xml.WriteAttributeString("result", report[1].Substring(0, space));
                                xml.WriteEndElement();
                                break;
                            default:
                                xml.WriteElementString(report[0].ToLowerInvariant(), report[1]);
                                break;
                        }
                    }
                    xml.WriteEndElement();
                }
            }

            private static bool IsStructureFile(string file)
            {
                using (var reader = new StreamReader(file))
                {
                    string first = reader.ReadLine() ?? "";
                    string second = reader.ReadLine() ?? "";
                    return first.StartsWith("<?xml") && (first.Contains("<psobject ") || second.Contains("<psobject "));
                }
            }

            /// <summary>
            /// A structure of one part, the input file, named after it.
            /// </summary>
            private void WriteStructure()
            {
                string name = Path.GetFileNameWithoutExtension(_input);
                using (var xml = XmlWriter.Create(_output, new XmlWriterSettings { Indent = true }))
                {
                    xml.WriteStartDocument();
                    xml.WriteStartElement("psobject");
                    xml.WriteAttributeString("version", "1");
                    xml.WriteAttributeString("date", DateTime.Now.ToString());
                    xml.WriteAttributeString("name", name);
                    xml.WriteAttributeString("units", "1.0");
                    xml.WriteStartElement("pdn_design");
                    xml.WriteAttributeString("name", name);
                    xml.WriteAttributeString("file", Path.GetFullPath(_input));
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                    xml.WriteEndDocument();
                }
            }
        }
    }
}
