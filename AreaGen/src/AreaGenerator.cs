using System;

using System.IO;

using System.Xml;

using System.Collections;



namespace AreaGen

{

	/// <summary>

	/// Generates Area Code code

	/// </summary>

	class AreaGenerator

	{

		/// <summary>

		/// where our settings file lives

		/// </summary>

		static string path;



		//

		// list of elements for the various settings

		//

		static XmlDocument doc;



		/// <summary>

		/// File that has the settings

		/// </summary>

		static string settingsFile;



		/// <summary>

		/// The project that's being worked on - this is set as a command line option

		/// </summary>

		static string projectName;



		/// <summary>

		/// entrypoint

		/// </summary>

		[STAThread]

		static void Main(string[] args)

		{

			if(args.Length != 2 && args.Length != 4) {

				Console.WriteLine("AreaGen usage:");

				Console.WriteLine("    areagen -p <Project> [-s <settings path>]");

				Console.WriteLine(" ");

				Console.WriteLine("Eg: areagen -p CalView  (for Area Library)");

				Console.WriteLine(@"Eg: areagen -p CalView -s %_WINCEROOT%\private\mdd\bin\i386\AreaGenTemplates\AreaLib     (for Area Library)");

				Console.WriteLine(@"Eg: areagen -p CalView -s %_WINCEROOT%\private\mdd\bin\i386\AreaGenTemplates\TestProj    (for Test Project)");

				return;

			}



			projectName = args[1];

			if(args.Length == 4 && args[3] != null)

				path=args[3] + "\\";

			else {

				// default settings.xml directory

				path = GetExeDir() + @"\AreaGenTemplates\AreaLib\";

				Console.WriteLine("Defaulting Setting.xml path to {0}", path);

			}

			settingsFile = path + "Settings.xml";



			try {

				foreach(string inFile in GetSourceFiles()){

					StreamReader sr = new StreamReader(path + inFile);

					string inputBuffer = sr.ReadToEnd();

					sr.Close();



					//

					//spin through the input, looking for places where we need to replace values

					//

					string outputBuffer = inputBuffer.Replace("{0}", projectName);



					//

					// write out the files

					//

					FileStream fs = File.Create(inFile);

					System.Text.Encoding encode = new System.Text.UTF8Encoding();

					byte[] bytes = encode.GetBytes(outputBuffer);

					fs.Write(bytes, 0, bytes.GetLength(0));

					fs.Close();

					Console.WriteLine("Generated: {0}", fs.Name);

				}

			}

			catch(Exception ae) {

				Console.Write("ERROR: ");

				Console.WriteLine(ae.Message);

				Console.WriteLine("");

				Console.WriteLine(ae.StackTrace);

				Environment.ExitCode = 1;

			}

			return;

		}



		/// <summary>

		/// gets the directory from which the Exe is being run

		/// </summary>

		static string GetExeDir()

		{

			System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();

			FileInfo fi = new FileInfo(typeof(AreaGenerator).Assembly.Location);

			return fi.DirectoryName;

		}



		/// <summary>

		/// names of the template files listed in the settings file

		/// </summary>

		static String[] GetSourceFiles() 

		{

			//

			// read the file

			//

			doc = new XmlDocument();

			doc.XmlResolver = null;

			doc.Load(settingsFile);



			XmlNode filesNode = GetSingleNode("Files");

			ArrayList files = new ArrayList();



			if(filesNode != null) {

				foreach(XmlNode n in filesNode.ChildNodes) {

					if(n.Name == "File") {

						files.Add(n.Attributes["Name"].Value);

					}

				}

			}



			return (String[]) files.ToArray(typeof(string));

		}



		/// <summary>

		/// gets a xml node - this method throws if there is more than one node of that name

		/// </summary>

		static XmlNode GetSingleNode(string name)

		{

			XmlNodeList lst = doc.GetElementsByTagName(name);

			if(lst.Count != 1) {

				throw new Exception("Shouldn't there only be one " + name + " node?");

			}

			return lst[0];

		}

	}

}
