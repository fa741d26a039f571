using System;

namespace Microsoft.MobileDevices.Utils
{
	/// <summary>
	///		CommandLineHelper encapsulates options and arguments.
	/// </summary>
	public class CommandLine 
	{
		// token to look for
		private const string tokens = "/-";
		// our arguments
		private string[] args = new string[0];

		/// <summary>
		/// Default constructor
		/// </summary>
		public CommandLine()
		{
		}

		/// <summary>
		///		Instatiates a CommandLineHelper object
		/// </summary>
		/// <param name="args">the command line arguments</param>
		public CommandLine(string[]args)
		{
			this.args = args;
		}

		/// <summary>
		///		Returns the parameters to test process
		/// </summary>
		/// <returns>parameters</returns>
		/// <example>
		///		<code>string a = commandLine.ToString(); // "/DEV manual /TOOL Production"</code>
		/// </example>
		public override string ToString()
		{
			string exeArgs = "";
			foreach(string a in this.args)
			{
				exeArgs += a + " ";
			}
			exeArgs = exeArgs.Trim();
			return exeArgs;
		}

		/// <example>
		///		<code>
		///		Parse(delegate(string Command, string Data ) 
		///			{ 
		///				switch (Command)
		///				{
		///					case "DEV":
		///						commandLineData["Dev"] = Data;				
		///						break;	
		///					case "Tool":
		///						commandLineData["Tool"] = Data;
		///						break;													
		///					default:
		///						Console.WriteLine("Unknown parameter '/{0};", Command); 
		///						return false; // bail with errors					
		///				} 
		///				return true; // continue processing
		///			}
		///		);</code>
		/// </example>
		public bool Parse(ParseArgs parseargs)
		{
			if (this.args.Length < 1)
			{
				return parseargs.Invoke(null, null); // no additional commandlines were passed
			}
			// build our hashtable of commandline args
			for(int i = 0; i < this.args.GetLength(0); i++)
			{
				string Command = this.args[i];
				string Data = "";
				// is there a data member to look at?
				// if so we want to pass this into the call back as well
				if (i + 1 < this.args.GetLength(0))
				{
					Data = this.args[i + 1];
				}
				if (!this.IsCommand(Command))
				{
					ArgumentException ex = new ArgumentException("Invalid argument!" + Command);
					throw ex; //Wrong paramters 
				}
				// clean up our command
				Command = Command.Remove(0, 1);
				// See if this a commadn
				if (IsCommand(Data))
				{
					Data = "";
				}
				else
				{
					i++;
				}
				if (!parseargs.Invoke(Command, Data))
					return (false);
			}
			return (true);
		}

		/// <summary>
		///		Tests to see if string is a command
		/// </summary>
		/// <param name="command">string to query</param>
		/// <returns>true if this is a command</returns>
		private bool IsCommand(string command)
		{
			if (command.CompareTo("") == 0)
				return (false);
			int i = CommandLine.tokens.IndexOf(command[0]);			
			if (i < 0)
				return (false);
			return (true); // this is indeed a command
		}

		/// <summary>
		/// Delegate used to specify a callback for each parameter in Parse command
		/// </summary>
		// Command = '/Foo' will pass  Command = 'Foo'
		// Command = '/Foo Bar will pass Command = 'Foo' and Data = 'Bar'
		public delegate bool ParseArgs(string Command, string Data);
	}
}
