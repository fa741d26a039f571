/*
 * Builds one run configuration from three layered sources. An XML options file in the application
 * folder gives defaults. A -@ file, holding either a plain-text command line or XML, comes next,
 * and the remaining command-line switches override both. Load drives these layers. Parse hands
 * arguments to CommandLine, which calls ParseArgs for each switch, and ParseArgs stores the values
 * and echoes each one to CommentsList. Seed and LogFile store nothing in the object and write
 * static state in RandomGen and LoggerServer instead.
 */
namespace Microsoft.MobileDevices.TuxNet
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Threading;
    using System.Collections;

    using Microsoft.WindowsCE.Logging;
    using Microsoft.MobileDevices.Utils;
    using Microsoft.MobileDevices.Utils.Xml;

    public class Options
    {
        // Load the configs in the following order 
        // 1) config file
        const string configFile = "Microsoft.MobileDevices.TuxNet.Options.config";
        
        // 2) commandline.txt file or whatever the -@ is given, plays back the cmdline from a file
        const string argumentsFile = "CommandLine.txt";	
        // 3) commandline options - this overrides anything set  in a dynamic config file

        internal const string AssemblyCommand       = "assembly";
        /// <summary>
        /// ParseArgs and DisplayHelp both use these switch names, so renaming one changes the
        /// accepted switch and the help text together; they must stay lowercase because ParseArgs
        /// compares against a lowercased command.
        /// </summary>
        internal const string SuiteCommand          = "suites";
        internal const string TestCommand           = "tests";

        private string  assemblyName;
        /// <summary>
        /// List fields start as empty arrays rather than null, and SplitList also returns an empty
        /// array for null input, so a list that was never set is empty.
        /// </summary>
        private string[] suiteList              = new string[0];
        private string[] testList               = new string[0];
        private string[] typeList               = new string[0];
        private string[] groupList              = new string[0];
        private string[] testIdList             = new string[0];
        private bool stress;
        /// <summary>
        /// The defaults here match the help text: repeat 1, logLevel Debug and priority
        /// AboveNormal, which is value 3.
        /// </summary>
        private int repeat = 1;
        private int maxtime;
        private bool shuffle;
        private bool stop;
        private Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel logLevel = Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel.Debug;
        private string user = "";
        private string[] plugins = new string[0];
        private string[] testConfig = new string[0];
        private ThreadPriority priority = ThreadPriority.AboveNormal;
        /// <summary>
        /// Replaced on every Parse call that has arguments, so it holds the parser for the most
        /// recent argument set.
        /// </summary>
        private CommandLine cmdline;
        private string saveto;
        private bool viewOnly;
        private string comment;
        /// <summary>
        /// Stays null unless -rununtil is given or the XML supplies a value.
        /// </summary>
        private RunUntilInfo runUntil;
        private bool disableSuiteBegin;
        private bool disableSuiteEnd;
        private bool disableTestCaseCleanup;
        private bool disableTestCaseInit;
        private bool breakOnFail;

        /// <summary>
        /// Later layers overwrite only the switches they mention. For example, if the config file
        /// sets repeat 5, CommandLine.txt has -repeat 2 and the command line has -repeat 3, the
        /// result is 3.
        /// </summary>
        public static Options Load(string[] args /* command line args */)
		{			
			Options options = new Options();

            // check for an options config file, if it's there use that as the defaults
            string filename = Path.Combine( Misc.GetAppFolder(), configFile );
   			// With no config file the constructor defaults remain in place.
   			if (File.Exists(filename))
			{
                options = LoadFromXmlFile(filename);
			}

            // if no args are passed, assume "-@ CommandLine.txt"
			if (args.Length == 0)
			{
				// With no arguments the default text file becomes mandatory:
				// GetCommandLineFromFile throws IOException if it exists neither as given nor in
				// the application folder.
				args = new string[]{"-@", argumentsFile};
			}

			// check for a -@ command, this is option 2) that should override any values from default options file
            // the -@ switch either must be the first or is not recognized!
			if (args[0] == "-@")
			{
				if (args.Length < 2)
					throw new ArgumentException("-@ parameter must have a valid filename");

                string filenameArg = args[1];

				FileInfo info = new FileInfo(filenameArg);
				// A .txt extension, in any case, is parsed onto the current object and keeps
				// config-file values it doesn't mention; any other extension is read as XML and
				// replaces the object, so the config-file values are dropped.
				if ( info.Extension.ToLower() == ".txt" )
                {
                    options.Parse(options.GetCommandLineFromFile(filenameArg));
                }
				else
				{
					options = LoadFromXmlFile(filenameArg); 
                }

                // remove the -@ and filename from the command line parameters array
                string[] args2 = new string[args.Length-2];
                // Drops the two consumed entries: {"-@","run.txt","-repeat","3"} becomes
                // {"-repeat","3"}, and exactly two entries leave an empty array, which Parse then
                // ignores.
                if (args.Length > 2)
                    Array.Copy(args, 2, args2, 0, args2.Length);
                args = args2;

            }

            // parse the cmd line values that override any option config file or the defaults
			options.Parse(args);

			return options;
		}

		public string AssemblyName { get { return assemblyName; } set {assemblyName = value;} }

		public string[] SuiteList { get { return suiteList; } set { suiteList = value; } }

        public string[] TestList { get { return testList; } set { testList = value; } }

        public string[] TestIdList { get { return testIdList; } set { testIdList = value; } }

        public string[] GroupList { get { return groupList; } set { groupList = value; } }

        public string[] TypeList { get { return typeList; } set { typeList = value; } }

		public bool Stress { get { return stress; } set { stress = value; } }

		public int Repeat { get { return repeat; } set { repeat = value; } }

		/// <summary>
		/// Because the value lives in RandomGen, it applies process-wide and survives Load swapping
		/// in a new Options object.
		/// </summary>
		public int Seed { get { return Microsoft.MobileDevices.Utils.RandomGen.Seed; } set { Microsoft.MobileDevices.Utils.RandomGen.Seed = value; } }

		public int MaxTime { get { return maxtime; } set { maxtime = value; } }

		public string User { get { return user; } set { user = value; } }

		/// <summary>
		/// A blank or whitespace-only name throws ArgumentNullException before LoggerServer is
		/// touched; the name is also held globally, not in this object.
		/// </summary>
		public string LogFile { get { return LoggerServer.FileName; } set { if (value.Trim() == "") throw new ArgumentNullException(value, "Empty logfile name!"); LoggerServer.FileName = value; } }

		public bool Shuffle { get { return shuffle; } set { shuffle = value; } }

		/// <summary>
		/// Has no setter and is excluded from XML, so only the -stop switch can set it.
		/// </summary>
		[XmlIgnore]
		public bool Stop { get { return stop; } }

        public Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel LogLevel { get { return logLevel; } set { logLevel = value; } }

        public string[] PlugIns { get { return plugins; } set { plugins = value; } }

        public string[] TestConfig { get { return testConfig; } set { testConfig = value; } }

        public string SaveTo { get { return saveto; } set { saveto = value; } }

        public bool ViewOnly { get { return viewOnly; } set { viewOnly = value; } }

        public ThreadPriority Priority { get { return priority; } set { priority = value; } }

        public string Comment { get { return comment; } set { comment = value; } }

        /// <summary>
        /// Determine if tests are run until the specified criteria is satisfied.
        /// </summary>
        public RunUntilInfo RunUntil { get { return runUntil; } set { runUntil = value; } }

        public bool DisableSuiteBegin { get { return disableSuiteBegin; } set { disableSuiteBegin = value; } }
        public bool DisableSuiteEnd { get { return disableSuiteEnd; } set { disableSuiteEnd = value; } }
        public bool DisableTestCaseCleanup { get { return disableTestCaseCleanup; } set { disableTestCaseCleanup = value; } }
        public bool BreakOnFail { get { return breakOnFail; } set { breakOnFail = value; } }
        public bool DisableTestCaseInit { get { return disableTestCaseInit; } set { disableTestCaseInit = value; } }

		/// <summary>
		/// An empty array does nothing, not even the header line. Otherwise each switch found is
		/// applied on top of the values already present, through ParseArgs used as the callback.
		/// </summary>
		private void Parse(string[] args)
		{
			if (args.Length > 0)
			{
                CommentsList.AddComment("TuxNet options:");
                cmdline = new CommandLine(args);
                cmdline.Parse(new CommandLine.ParseArgs(ParseArgs));
			}
		}
        
		/// <summary>
		/// Usage text goes to GlobalLogger, not the console.
		/// </summary>
		public static void DisplayHelp()
		{
			WriteLine( string.Format("usage: TuxNet -{0} X [options ...]",AssemblyCommand) );
			WriteLine("  parameters can be entered in any order");
			WriteLine( string.Format("  -{0} is required, all other parameters are optional.", AssemblyCommand) );
			WriteLine("");
			WriteLine("Options:");
			WriteLine("-@        X : read command line arguments from an xml or txt file");
            WriteLine("              this option must be first on the command line if used.");
            WriteLine("              any other command line arguments will override it");
			WriteLine( string.Format("-{0} X : name of dll containing tests", AssemblyCommand) );
			WriteLine( string.Format("-{0}   X : semicolon delimited list of ITestSuite objects in the assembly to execute", SuiteCommand) );
			WriteLine("             (optional, run all suites in assembly if none specified)");
			WriteLine( string.Format("-{0}    X : semicolon delimited list of test names to run", TestCommand) );
			WriteLine("             (optional, run all tests in suite if none specified)");
			WriteLine("-testid   X : semicolon delimited list of test IDs to run");
            WriteLine("-type     X : semicolon delimited list of test types to run");
			WriteLine("-group    X : semicolon delimited list of test groups to run");
            WriteLine("-stress     : stress mode, runs a single test based on assigned weight");
			WriteLine("-repeat   X : repeat tests X number of times, default is 1");
            WriteLine("-rununtil X : repeat each test until the specified result with an optional max number of tries");
            WriteLine("              result is a Logging.Result, max is a positive integer. Values are seperated by :");
            WriteLine("              examples: Pass:42   run until the test passes or 42 attempts");
            WriteLine("                        Fail      run until the test fails");
			WriteLine("-maxtime  X : stop running tests after X seconds have elapsed");
			WriteLine("-user     X : user data to pass to test via ITestHarness interface");
			WriteLine("-logfile  X : name of the file used for logging test results. no extn required");
			WriteLine("              the extn '.log' will be added automatically. 'results' is the default name.");
            WriteLine("-shuffle    : run tests in random order");
			WriteLine("-seed     X : seed for random number generator, default is system tick count");
			WriteLine("-stop       : stop all running instances of the TuxNet");
			WriteLine("-plugins  X : semicolon delimited list of plugins to load.");
			WriteLine("             Plugins are specifed like [assemblyname:classname]");
			WriteLine("             example plugin.dll:Plugin;plugin2.dll:Plugin2");
			WriteLine("-loglevel X : set verbose logging to level X where X is a either a value 0-5 or a named Value. 3 (Debug) is the default");
			WriteLine("              0 - Summary");
			WriteLine("              1 - Info");
			WriteLine("              2 - Detailed");
			WriteLine("              3 - Debug");
			WriteLine("              4 - Copious");
			WriteLine("              5 - Exhaustive");
			WriteLine("-testconfig X : read test run info from an xml file");
            WriteLine("-viewonly     : Just display info about the tests but don't execute them");
            WriteLine("-saveto       : Creat a default xml config file for tests");
            WriteLine("-priority   X : Set the thread priority for TuxNet, 0=Lowest, 4=Highest, defaults to 3(above normal)");
            WriteLine("-comment    X : Add a comment to the log");
            WriteLine("-nobegin      : Disables calling the default Begin method for the Test Suite.");
            WriteLine("-noend        : Disables calling the default End method for the Test Suite.");
            WriteLine("-noinit       : Disables calling the init method specified in the TestCaseInitAttribute attribute for each test");
            WriteLine("-nocleanup    : Disables calling the cleanup method specified in the TestCaseCleanupAttribute attribute for each test");
			WriteLine("");
			WriteLine("examples: ");
			WriteLine("");
			WriteLine("TuxNet -assembly Microsoft.MobileDevices.TuxNet.Tests.Samples.dll -suites SampleTestSuite -tests Test1;Test2 -loglevel Debug");
			WriteLine("TuxNet -@ CommandLine.txt");
		}

        private static void WriteLine(string str)
		{
			// Passing the text as the argument of a "{0}" format keeps braces inside help lines
			// from being read as format items.
			Microsoft.MobileDevices.Utils.GlobalLogger.AddComment("{0}", str);
		}

        /// <summary>
        /// Unlike the text-file path there is no application-folder fallback: the name must resolve
        /// as given, or ArgumentException is thrown.
        /// </summary>
        private static Options LoadFromXmlFile(string fileName)
        {
            CommentsList.AddComment("getting arguments from xml file " + fileName);
    
            Options newOptions = null;
            if (File.Exists(fileName))
            {
                // load the file then override it
                newOptions = (Options)Microsoft.MobileDevices.Utils.Xml.XmlHelper.Deserialize(typeof(Options), fileName);
            }
            else
            {
                throw new System.ArgumentException("TuxNet config file not found: " + fileName);
            }

            return newOptions;
        }

        /// <summary>
        /// Only the first line of the file is read.
        /// </summary>
        private string[] GetCommandLineFromFile(string fileName)
        {
            CommentsList.AddComment("getting arguments from txt file " + fileName);

            // A name that isn't found as given is retried inside the application folder, so a bare
            // "CommandLine.txt" beside the executable still resolves.
            if (File.Exists(fileName) == false)
            {
                string appFolder = Microsoft.MobileDevices.Utils.Misc.GetAppFolder();
                fileName = appFolder + @"\" + fileName;
            }

            if (File.Exists(fileName) == false)
                throw new System.IO.IOException(fileName + " can't be found or is not a valid file, either put the file in the same folder as TuxNet or pass the exact filename to TuxNet");
            
            string line;
            using (StreamReader sr = new StreamReader(fileName))
            {
                // An empty file yields "", which ends up as an empty argument array.
                line = sr.ReadLine() ?? "";
            }

            // the params will now be in the [0] element, break them by the quotes
            char[] chars = new char[]{'"'};
            // Quotes protect values containing spaces: -assembly "my tests.dll" -repeat 2 splits
            // into "-assembly ", "my tests.dll" and " -repeat 2", which then become
            // {"-assembly","my tests.dll","-repeat","2"}.
            string[] args = line.Split(chars);

            ArrayList argList = new ArrayList();
            
            // check for file names, these will be denoted by the quotes and occupy bracket positions 1, 3, 5, etc..
            foreach(string arg in args)
            {
                string temp = arg.Trim();
                // Only a segment that starts with '-' after trimming is split on spaces; any other
                // segment, quoted or not, is kept whole as one argument.
                if (temp.StartsWith("-"))
                {
                    char[] delim2 = new char[]{' '};
                    string[] args2 = temp.Split(delim2);
                    argList.AddRange(args2);
                }
                else // file name parameter
                    argList.Add(temp);
            }

            // return a new, string[], command line for options' consumption
            args = new string[argList.Count];
            argList.CopyTo(args);

            // need to cleanup left over entries (empty strings left by the csv parsing)
            args = this.CleanStringList(args); //<- This was added because the command line parser can't handle blank strings in the parameters list 

            return args;
        }

        /// <summary>
        /// Splits on ';' and keeps empty entries: "Test1;Test2" gives {"Test1","Test2"}, "A;" gives
        /// {"A",""} and "" gives {""}.
        /// </summary>
        private string[] SplitList(string list)
        {
            string[] retVal = new string[0];

            if (list != null)
            {
                char[] delimiter = new char[]{';'};				
                retVal = list.Split(delimiter);
            }

            return retVal;
        }

        /// <summary>
        /// Called once per switch with its data. The command is matched case-insensitively, but the
        /// data is used as given. A repeated switch overwrites the earlier value, and lists are
        /// replaced rather than appended. The method returns false only for a null command, and an
        /// unrecognized switch throws.
        /// </summary>
        private bool ParseArgs(string command, string data)
        {
            // Built on every call but thrown only by the default branch.
            ArgumentException paramException = new System.ArgumentException("Invalid Paramater!");
	    
            if (command == null) return false;

            // The switch is logged before it is checked, so an unknown switch still appears in the
            // log before the exception.
            CommentsList.AddComment(command + " = " +  data);

            switch(command.ToLower())
            {
                case AssemblyCommand:
                    assemblyName = data;
                    break;
                case SuiteCommand:
                case "suite":
                    suiteList = SplitList(data);
                    break;
                case TestCommand:
                case "test":
                    testList = SplitList(data);
                    break;
                case "testid":
                    testIdList = SplitList(data);
                    break;
                // Flag switches like this one ignore their data.
                case "stress":
                    Stress = true;
                    break;
                case "type":
                    typeList = SplitList(data);
                    break;
                case "group": case "groups":
                    groupList = SplitList(data);
                    break;
                case "repeat":
                    // Numeric switches go through Convert.ToInt32, so non-numeric data throws
                    // FormatException and aborts Load.
                    repeat = Convert.ToInt32(data);
                    break;
                case "rununtil":
                    runUntil = new RunUntilInfo(data);
                    break;
                case "maxtime":
                    maxtime = Convert.ToInt32(data);
                    break;
                case "seed":
                    Microsoft.MobileDevices.Utils.RandomGen.Seed = Convert.ToInt32(data);
                    break;
                case "user":
                    user = data;
                    break;
                case "logfile":
                    LogFile = data;
                    break;
                // Splits a full path: "\logs\run1" sets LogFile to "run1" and LoggerServer.Path to
                // "\logs"; LogFile is assigned first, so a value ending in a separator gives an
                // empty name and throws before Path changes.
                case "f":
                    LogFile = Path.GetFileName(data);
                    LoggerServer.Path = Path.GetDirectoryName(data);
                    break;
                case "shuffle":
                    Shuffle = true;
                    break;
                case "stop":
                    stop = true;
                    break;
				case "plugin": case "plugins":
					plugins = SplitList(data);
					break;
				case "loglevel":
					// Data must have at least one character because data[0] is read; a leading
					// digit takes the numeric path ("3" gives Debug), otherwise the name is looked
					// up, for example "Copious".
					if ( Char.IsDigit(data[0]) )
						logLevel = (Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel) Convert.ToUInt16(data);
					else
						logLevel = (Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel)Microsoft.MobileDevices.Utils.Xml.XmlHelper.StringToEnum(typeof(Microsoft.MobileDevices.Utils.GlobalLogger.VerboseLevel), data);
					break;
				case "testconfig":
					testConfig = SplitList(data);
					break;
                case "saveto":
                    saveto = data;
                    break;
                case "viewonly":
                    viewOnly = true;
                    break;
                case "priority":
                    // ThreadPriority values run from 0 for Lowest to 4 for Highest, so "3" gives
                    // AboveNormal, the default.
                    priority = (ThreadPriority)Enum.ToObject(typeof(ThreadPriority), Convert.ToInt32(data));
                    break;
                case "comment":
                    Comment = data;
                    break;
                case "nobegin":
                    DisableSuiteBegin = true;
                    break;
                case "noend":
                    DisableSuiteEnd = true;
                    break;
                case "noinit":
                    DisableTestCaseInit = true;
                    break;
                case "nocleanup":
                    DisableTestCaseCleanup = true;
                    break;
                case "break":
                    BreakOnFail = true;
                    break;
                default:
                    throw paramException;
            }

            return true;
        }
        
        /// <summary>
        /// Removes only exactly empty strings and keeps the remaining entries in order.
        /// </summary>
        private string[] CleanStringList(string[] list)
        {
            ArrayList arrayList = new ArrayList();
            foreach(string s in list)
            {
                if (s != "")
                {
                    arrayList.Add(s);
                }
            }
            
            return (string[])arrayList.ToArray(typeof(string));
        }
    }
}
