/*
 * Supplies the replay directory path by running a PowerShell query against the local transport
 * service. The result is cached and refreshed no more often than the configured period through an
 * InfrequentDoer.
 */
using System;
using System.IO;

using Common.PowerShell;

using Enterprise.Common;
using Enterprise.Common.Logging;
using Enterprise.Common.Threading;

namespace BusinessRules.Scanning
{
	public sealed class ReplayDirectoryProvider
	{
		public ReplayDirectoryProvider(TimeSpan recalculateReplyPathPeriod, ICurrentTimeProvider currentTimeProvider, IComponentLogger logger)
		{
			_logger = logger;
			_infrequentDoer = new InfrequentDoer(recalculateReplyPathPeriod, currentTimeProvider, true);
			_getReplayPathCommandlet = "$(Get-TransportService $env:computername).ReplayDirectoryPath.PathName";
		}

		public string ReplayDirectory
		{
			get
			{
				// The query runs only when the InfrequentDoer permits; between refreshes, the last
				// cached path is returned.
				_infrequentDoer.InfrequentDo(delegate
				{
					_pathToReplayDirectory = GetReplayDirectoryPath();
				});

				return _pathToReplayDirectory;
			}
		}

		private string GetReplayDirectoryPath()
		{
			// A fresh PowerShell script object is created for each lookup.
			var exchangePowerShellScript = new ExchangePowerShellScript(_logger, PowershellVersion.Implicit_1);

			var path = exchangePowerShellScript.Run(_getReplayPathCommandlet).Trim();

			// An empty or whitespace-only result means the path is not configured, and the code
			// throws rather than returning a blank path.
			if (path.IsNullOrWhiteSpace())
			{
				throw new ReplyDirectoryNotConfiguredException();
			}

			// A configured path that does not exist on disk is also rejected, with the path given
			// as the exception message.
			if (!Directory.Exists(path))
			{
				throw new DirectoryNotFoundException(path);
			}

			return path;
		}

		private readonly IComponentLogger _logger;

		private string _pathToReplayDirectory;

		private readonly string _getReplayPathCommandlet;

		private readonly InfrequentDoer _infrequentDoer;
	}

	[Serializable]
	public sealed class ReplyDirectoryNotConfiguredException: Exception
	{
		public ReplyDirectoryNotConfiguredException()
		{
		}
	}
}
