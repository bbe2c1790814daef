/*
 * Builds a server identity (host name, unique identifier, optional region) from the aws.config XML
 * file in the application's base directory. LoadFromConfig is the only way to get an instance,
 * because the constructor is private. It returns null on every failure: the file cannot be loaded,
 * it has no root, it has no ServerInfo element, or it lacks either required node. The values are
 * read once and the setters are private, so they do not change afterwards.
 */
using System;
using System.IO;
using System.Xml;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
	class AwsServerInfo : IServer
	{
		const string AwsConfigXmlFile = "aws.config";
		const string HostNodeName = "HostName";
		const string UniqueIdentifierNodeName = "UniqueIdentifier";
		const string ServerInfoNodeName = "ServerInfo";
		const string RegionNodeName = "Region";

		string hostname;
		public string Hostname
		{
			get { return hostname; }
			private set { hostname = value; }
		}

		string uniqueIdentifier;
		public string UniqueIdentifier
		{

			get { return uniqueIdentifier; }
			private set { uniqueIdentifier = value; }
		}

		string region;
		public string Region
		{
			get { return region; }
			private set { region = value; }
		}

		static readonly ILogger log = GeoStreamSettings.GeoStreamLog;

		private AwsServerInfo(string hostnameIn, string uniqueIdentifierIn,
			string regionIn)
		{
			Hostname = hostnameIn;
			UniqueIdentifier = uniqueIdentifierIn;
			Region = regionIn;
		}

		public static AwsServerInfo LoadFromConfig()
		{
			var doc = new XmlDocument();
			var serverConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AwsConfigXmlFile);

			try
			{
				// Any load exception, such as a missing file or malformed XML, is swallowed and
				// surfaces only as a null result, with nothing logged.
				doc.Load(serverConfigFile);
			}
			catch
			{
				return null;
			}

			XmlElement root = doc.DocumentElement;
			if (root == null)
			{
				return null;
			}
			// The path is relative to the root, so ServerInfo must be a direct child of the
			// document element.
			XmlNode serverInfo = root.SelectSingleNode(ServerInfoNodeName);
			if (serverInfo == null)
			{
				log.Debug("No {0} node found in {1}", ServerInfoNodeName, AwsConfigXmlFile);
				return null;
			}

			XmlNode hostnameNode = serverInfo.SelectSingleNode(HostNodeName);
			XmlNode instanceIdNode = serverInfo.SelectSingleNode(UniqueIdentifierNodeName);
			XmlNode regionNode = serverInfo.SelectSingleNode(RegionNodeName);

			if (regionNode == null)
			{
				log.Debug("Optional {0} node missing in {1} node", RegionNodeName, ServerInfoNodeName);
			}

			// Both missing names are collected so that one warning lists them together, for
			// example "Missing HostName, UniqueIdentifier".
			if (hostnameNode == null || instanceIdNode == null)
			{
				var missingNodes = new System.Collections.Generic.List<string>();
				if (hostnameNode == null)
				{
					missingNodes.Add(HostNodeName);
				}

				if (instanceIdNode == null)
				{
					missingNodes.Add(UniqueIdentifierNodeName);
				}

				log.Warn("Failed to load {0} node information. Missing {1}", ServerInfoNodeName, String
					.Join(", ", missingNodes.ToArray()));
				return null;
			}

			var hostname = hostnameNode.InnerText;
			var instanceId = instanceIdNode.InnerText;
			// A missing Region gives a null Region property rather than a failure.
			var region = regionNode == null ? null : regionNode.InnerText;

			return new AwsServerInfo(hostname, instanceId, region);
		}
	}
}
