/*
 * Keeps the report timestamp in a text file. It reads the file, first moving it from an older path
 * when needed, pulls the next value from a report's Raport element, and writes it back. Errors are
 * caught inside each method, logged through the host, and turned into a null or false result.
 */
using Dravodor.VarastoStore.PluginInterface;
using System;
using System.IO;
using System.Xml;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.Timestamp
{
	internal class TimestampService
	{
		private readonly IVarastoHost host;
		private readonly IVarastoPluginV5 plugin;
		/// <summary>
		/// Both paths are relative, so they resolve against the process's current directory.
		/// </summary>
		private const string OLD_TIMESTAMP_FILE_NAME = "ts/tsMonitorReport.txt";
		private const string TIMESTAMP_FILE_NAME = "Timestamp/ts_MonitorReport.txt";

		public TimestampService(IVarastoHost host, IVarastoPluginV5 plugin)
		{
			this.host = host;
			this.plugin = plugin;
		}

		public string GetCurrentTimestamp()
		{
			// Runs on every read. It moves the file only when the new file is absent and the old
			// one exists, so an existing new file is never overwritten.
			MigrateTimestampFile();
			if (File.Exists(TIMESTAMP_FILE_NAME))
				return File.ReadAllText(TIMESTAMP_FILE_NAME);
			host.LogWarning(plugin, "File with timestamp not found, starting from null timestamp.");
			return null;
		}

		private void MigrateTimestampFile()
		{
			try
			{
				if (!File.Exists(TIMESTAMP_FILE_NAME) && File.Exists(OLD_TIMESTAMP_FILE_NAME))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(TIMESTAMP_FILE_NAME));
					File.Move(OLD_TIMESTAMP_FILE_NAME, TIMESTAMP_FILE_NAME);
				}
			}
			catch (Exception ex)
			{
				host.LogError(plugin, "Unable to move old timestamp file to new location. This may cause the plugin to start from null timestamp. Please check file permissions and ensure the application has access to the directory.", ex);
			}
		}

		/// <summary>
		/// Returns the NewTimestamp attribute of the first Raport element in document order. The
		/// result is null when the attribute is missing, when no such element exists, or when the
		/// XML fails to parse.
		/// </summary>
		public string GetTimestampFromXml(string xml)
		{
			try
			{
				using (var stringReader = new StringReader(xml))
				{
					using (var reader = XmlReader.Create(stringReader))
					{
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element && reader.Name == "Raport")
								return reader.GetAttribute("NewTimestamp");
						}
					}
				}
				host.LogError(plugin, "XML is in invalid format: 'Raport' element with 'NewTimestamp' attribute not found.", null);
				return null;
			}
			catch (Exception ex)
			{
				host.LogError(plugin, "Failed to parse timestamp from XML", ex);
				return null;
			}
		}

		/// <summary>
		/// Creates the directory if needed and overwrites the whole file. Failures return false,
		/// which drives the caller's retry pipeline.
		/// </summary>
		public bool SaveTimestamp(string timestamp)
		{
			try
			{
				string directory = Path.GetDirectoryName(TIMESTAMP_FILE_NAME);
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
				File.WriteAllText(TIMESTAMP_FILE_NAME, timestamp);
				return true;
			}
			catch (Exception ex)
			{
				host.LogError(plugin, "Failed to save timestamp", ex);
				return false;
			}
		}
	}
}
