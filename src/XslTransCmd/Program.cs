/*
 * Runs a command-line XSLT transformation: it reads switch arguments into local settings, checks
 * that input, stylesheet and output paths were all given, then compiles the stylesheet and writes
 * the transformed input to the output file. Option parsing and the transformation each sit in
 * their own try block, so any exception is reported as "Error: message" and gives exit code 1.
 * ShowHelp prints the usage text after parse or validation errors and when help is asked for. A
 * run that transforms successfully, or that only shows help, returns 0.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Text;

namespace XslTransCmd
{
    class Program
    {
        /// <summary>
        /// Returns the process exit code. It is 0 after a finished transformation or a help
        /// request, and 1 after any parse, validation or transformation error.
        /// </summary>
        static int Main(string[] args)
        {
            // parameters - below are just some default values that are used, if the parameters are not set via command line
            string strInputFilename = "";
            string strXslFilename = "";
            string strOutputFilename= "";
            // Collects every -p name=value pair in command-line order and hands them to the
            // stylesheet during Transform.
            XsltArgumentList argsXslFileParams = new XsltArgumentList();
            Encoding encodingOutFile = Encoding.UTF8;
            XsltSettings xsltSettings = new XsltSettings();
            // Lets the stylesheet call document() to read further XML files while it runs.
            xsltSettings.EnableDocumentFunction = true;
            bool blnHelpNeeded = false;
            int intRet = 0;
            
            // get parameters using switches
            try
            {
                
                // Option switches with a value advance i past that value, so the loop never treats
                // a value as a switch. If a switch is the last argument, args[++i] throws
                // IndexOutOfRangeException, and the catch below turns this into an error plus
                // help. A switch given twice keeps its last value.
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "-i":
                        case "-input":
                            strInputFilename = args[++i];
                            Console.WriteLine("XML source file: {0}", strInputFilename);
                            break;

                        case "-x":
                        case "-xslt":
                            strXslFilename = args[++i];
                            Console.WriteLine("XSL transformation file: {0}", strXslFilename);
                            break;

                        case "-o":
                        case "-output":
                            strOutputFilename = args[++i];
                            Console.WriteLine("Target file: {0}", strOutputFilename);
                            break;

                        case "-h":
                        case "-help":
                            blnHelpNeeded = true;
                            break;

                        case "-e":
                        case "-encoding":
                            // Matching is exact and case-sensitive: "UTF8" and "ASCII" are
                            // accepted, while "utf8" falls to the default branch and ends the run.
                            switch (args[++i])
                            {
                                case "UTF8":
                                    encodingOutFile = System.Text.Encoding.UTF8;
                                    break;
                                case "ASCII":
                                    encodingOutFile = System.Text.Encoding.ASCII;
                                    break;
                                default:
                                    throw new Exception("Option -e: not supported encoding selected");                            
                            }
                            break;

                        case "-p":
                        case "-parameter":
                            
                            string strParam = args[++i];
                            // Splits on every '=', so exactly one '=' is required. For example,
                            // "a=b=c" gives three parts and is rejected, while "a=" gives ["a",
                            // ""] and passes an empty string as the value.
                            string[] strParamParts = strParam.Split('=');
                            
                            if (strParamParts.Length == 2)
                            {
                                // The parameter is added with an empty namespace URI, so it binds
                                // to a top-level xsl:param that has no namespace prefix.
                                argsXslFileParams.AddParam(strParamParts[0],"", strParamParts[1]);
                                Console.WriteLine("XSLT parameter: {0}={1}", strParamParts[0], strParamParts[1]);
                            }
                            else
                            {
                                throw new Exception(string.Format("XSLT parameter could not be parsed: {0}", args[i]));
                            }
                            break;

                        default:
                            throw new Exception(string.Format("Wrong parameter or option: {0}", args[i]));
                    }
                    
                }


            } // end try for get parameters
            catch (Exception ex) // standard exception
            {
                // Help is shown only after an error here, so a bad argument next to -h still
                // yields exit code 1.
                Console.WriteLine("Error: {0}", ex.Message);
                ShowHelp();
                return 1;
            }


            // show help, if needed
            if (blnHelpNeeded)
            {
                // -h wins over missing mandatory parameters, but only after the whole argument
                // list has parsed without error.
                ShowHelp();
                return 0;
            }
            
            // some further testing if are all mandatory parameters set
            if (strInputFilename == "")
            {
                // The mandatory checks run in the order input, xslt, output, and only the first
                // missing one is reported.
                Console.WriteLine("Error: Missing parameter -input");
                ShowHelp();
                return 1;
            }
            
            if (strXslFilename == "")
            {
                Console.WriteLine("Error: Missing parameter -xslt");
                ShowHelp();
                return 1;
            }
            if (strOutputFilename == "")
            {
                Console.WriteLine("Error: Missing parameter -output");
                ShowHelp();
                return 1;
            }
           
            // transformation
            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // These reader settings apply only to reading the stylesheet file. A DTD is
                // allowed in it, and with a null resolver, external references from that DTD are
                // not fetched.
                readerSettings.ProhibitDtd = false;
                readerSettings.XmlResolver = null;
                
                // prepare transformation
                XslCompiledTransform xslFile = new XslCompiledTransform();
                // The separate XmlUrlResolver given to Load resolves xsl:import and xsl:include
                // targets, and it serves document() together with EnableDocumentFunction.
                xslFile.Load(XmlReader.Create(strXslFilename, readerSettings), xsltSettings, new XmlUrlResolver());
                
                // output settings
                XmlWriterSettings settingsOut = new XmlWriterSettings();
                settingsOut.Indent = true;
                // Auto conformance lets the stylesheet emit output that is not a single-rooted
                // document, such as plain text or several top-level elements.
                settingsOut.ConformanceLevel = ConformanceLevel.Auto;
                settingsOut.Encoding = encodingOutFile;
                
                // transform
                var writer = XmlWriter.Create(strOutputFilename, settingsOut);
                // The input is passed as a path or URI, so XslCompiledTransform opens and parses
                // it itself; it does not go through readerSettings. Close afterwards flushes
                // buffered output to the file.
                xslFile.Transform(strInputFilename, argsXslFileParams, writer);
                writer.Close();
                Console.WriteLine("Xsl transformation finished successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
                // Any failure while loading, compiling or transforming is reported here, and the
                // run ends with exit code 1.
                intRet = 1;
            }


            return intRet;
        } // end main
        
        /// <summary>
        /// Writes the usage text to the console, headed by the running assembly's full name (name,
        /// version, culture and key token).
        /// </summary>
        static void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine(System.Reflection.Assembly.GetExecutingAssembly().FullName);
            Console.WriteLine();
            Console.WriteLine("Usage: xsltranscmd parameters [options]");
            Console.WriteLine();
            Console.WriteLine("  Parameters (mandatory):");
            Console.WriteLine();
            Console.WriteLine("   -i|input  <filename>           XML source file");
            Console.WriteLine("   -x|xslt   <filename>           XSL transformation file");
            Console.WriteLine("   -o|output <filename>           target file");
            Console.WriteLine();
            Console.WriteLine("  Options (optional):");
            Console.WriteLine();
            Console.WriteLine("   -h|help                        show help");
            Console.WriteLine("   -e|encoding  <encoding>        UTF8 (default), ASCII");
            Console.WriteLine("   -p|parameter <name>=<value>    define XSLT parameter with given value");
            Console.WriteLine();
            Console.WriteLine("Jane Doe XX-X/ABC00-Jdo (000)");
            return;
        }
        
    }
}
