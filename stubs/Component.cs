// Stand-in for the product's TrackIt.Framework.Component assembly, which is not part of this
// component: only the members the configuration component calls.
using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
	public enum ComponentInstanceType
	{
		Local,
		Service
	}

	public enum InstanceCreationStrategyType
	{
		Undefined
	}

	/// <summary>
	/// Creates the instance of a class named by its assembly-qualified name.
	/// </summary>
	public interface IInstanceCreationStrategy
	{
		object GetInstance(string className);
	}

	/// <summary>
	/// Creates one instance per class name, and hands back that same instance on every later call.
	/// </summary>
	public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
	{
		private Dictionary<string, object> _instances = new Dictionary<string, object>();

		public object GetInstance(string className)
		{
			lock (_instances)
			{
				object instance;
				if (!_instances.TryGetValue(className, out instance))
				{
					instance = Activator.CreateInstance(Type.GetType(className, true));
					_instances.Add(className, instance);
				}

				return instance;
			}
		}
	}

	/// <summary>
	/// Creates a new instance on each call.
	/// </summary>
	public class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
	{
		public object GetInstance(string className)
		{
			return Activator.CreateInstance(Type.GetType(className, true));
		}
	}

	/// <summary>
	/// What a component's remoting server offers to the program that hosts it.
	/// </summary>
	public interface IRemoteServer
	{
		bool EnableServerMode { get; set; }

		bool IsRunning { get; }

		string ServiceName { get; }

		string ImplementationAssemblyName { get; }

		void Reinitialize(object initData);

		InstanceInformation GetInstanceInformation();

		void Start();

		void Stop();
	}

	/// <summary>
	/// Describes a running instance of a component.
	/// </summary>
	[Serializable]
	public class InstanceInformation
	{
		private string _description;
		private string _componentName;
		private string _serviceName;
		private string _uri;
		private string _hostName;
		private string _port;
		private string _registrationName;
		private string _implementationClassName;
		private string _instanceType;
		private string _implementationAssemblyVersion;

		public InstanceInformation(string description,
			string componentName,
			string serviceName,
			string uri,
			string hostName,
			string port,
			string registrationName,
			string implementationClassName,
			string instanceType,
			string implementationAssemblyVersion)
		{
			_description = description;
			_componentName = componentName;
			_serviceName = serviceName;
			_uri = uri;
			_hostName = hostName;
			_port = port;
			_registrationName = registrationName;
			_implementationClassName = implementationClassName;
			_instanceType = instanceType;
			_implementationAssemblyVersion = implementationAssemblyVersion;
		}

		public string Uri
		{
			get { return _uri; }
		}

		public string ImplementationClassName
		{
			get { return _implementationClassName; }
		}

		public string InstanceType
		{
			get { return _instanceType; }
		}

		public string ImplementationAssemblyVersion
		{
			get { return _implementationAssemblyVersion; }
		}
	}
}
