/*
 * Picks an implementation by argument count: with two or more arguments it sets up remoting and a
 * ConfigurationRemote, otherwise it takes the factory's instance; extra arguments are ignored. It
 * then reads the sample component's root section and prints the tree, and for the remote form also
 * the service's instance data. The using block disposes either form.
 */
using System;
using System.Runtime.Remoting;
using TrackIt.Core.Configuration.MultisourceConfigurationImpl;
using TrackIt.Framework.Component;

namespace TrackIt.Core.Configuration.Example
{
	/// <summary>
	/// Reads the configuration of the sample component and prints its sections and parameters: in
	/// process, or, given a host and a port, from the configuration service.
	/// Usage: TrackIt.Core.Configuration.Example.exe [host port]
	/// </summary>
	internal static class Program
	{
		private const string ComponentNamespace = "TrackIt.Sample";

		private static void Main(string[] args)
		{
			Configuration configuration;
			if (args.Length >= 2)
			{
				// Loads remoting settings from this program's own config file, which must happen
				// before the remote configuration is used.
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
				configuration = new ConfigurationRemote();
				configuration.Host = args[0];
				// int.Parse throws FormatException for a port that is not a number.
				configuration.Port = int.Parse(args[1]);
				configuration.OnInit(null);
			}
			else
			{
				configuration = ConfigurationFactory.GetInstance();
			}

			using (configuration)
			{
				RampConfigurationLocator locator = new RampConfigurationLocator(ComponentNamespace, "SERVICE", Environment.MachineName);
				Print(configuration.GetRootSection(locator), string.Empty);

				if (configuration is ConfigurationRemote)
				{
					InstanceInformation instanceInformation = configuration.GetInstanceInformation();
					Console.WriteLine("Service {0} ({1}, {2}), running: {3}, version {4}, time zone {5}",
						instanceInformation.Uri,
						instanceInformation.InstanceType,
						instanceInformation.ImplementationClassName,
						configuration.IsRunning,
						configuration.GetProductVersion(),
						configuration.GetTrackItServerTimeZoneName());
				}
			}
		}

		/// <summary>
		/// Prints one line per section and parameter, two spaces deeper per level: a root "Sample"
		/// with parameter Port 8080 and subsection "Sub" prints "[Sample]", "  Port = 8080", "
		/// [Sub]".
		/// </summary>
		private static void Print(ConfigurationSection section, string indent)
		{
			Console.WriteLine("{0}[{1}]", indent, section.Name);
			foreach (ConfigurationParameter parameter in section.GetParameters().Values)
			{
				Console.WriteLine("{0}  {1} = {2}", indent, parameter.Name, GetValueText(parameter));
			}

			foreach (ConfigurationSection subsection in section.GetSubsections().Values)
			{
				Print(subsection, indent + "  ");
			}
		}

		private static string GetValueText(ConfigurationParameter parameter)
		{
			if (parameter is StringConfigurationParameter)
			{
				return ((StringConfigurationParameter)parameter).Value;
			}

			if (parameter is TextConfigurationParameter)
			{
				return ((TextConfigurationParameter)parameter).Value;
			}

			if (parameter is ListConfigurationParameter)
			{
				return String.Join(", ", ((ListConfigurationParameter)parameter).Value);
			}

			// Date, date-time, float and integer parameters land here and print in their XML form
			// through their ToString overrides.
			return parameter.ToString();
		}
	}
}
