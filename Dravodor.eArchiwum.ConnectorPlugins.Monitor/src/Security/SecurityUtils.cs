/*
 * Reads a PEM private key embedded as a manifest resource in this assembly and chooses the
 * resource by environment name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.Security
{
	static class SecurityUtils
	{		
		public static string GetPrivateKey(string environment)
		{
			if (environment == null)
				throw new ArgumentNullException(nameof(environment));
			// For example, environment "Prod" gives
			// "Dravodor.eArchiwum.ConnectorPlugins.Monitor.assets.private.Prod.pem".
			string resourceName = $"Dravodor.eArchiwum.ConnectorPlugins.Monitor.assets.private.{environment}.pem";
			var assembly = typeof(SecurityUtils).Assembly;
			// The match is ordinal and therefore case-sensitive. An unknown environment returns
			// null rather than throwing.
			if (!assembly.GetManifestResourceNames().Contains(resourceName, StringComparer.Ordinal))
			{
				return null;
			}
			using (var stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					return null;
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
