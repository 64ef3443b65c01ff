using MonoTorrent.Client;
using MonoTorrent.Client.Encryption;
using System;

internal class EngineOptions
{
	/// <summary>
	/// Disallowed maps to no encryption, the policy with value zero to RC4Full, and any other to
	/// All.
	/// </summary>
	internal int DownloadRateLimit = 0;

	internal int UploadRateLimit = 0;

	/// <summary>
	/// The Encryption mode
	/// </summary>
	internal UpdatePolicy Encryption = UpdatePolicy.Passive;


	/// <summary>
	/// The maximum number of connections
	/// </summary>
	internal int MaxConnections = 200;

	/// <summary>
	/// The minimum port listen range
	/// </summary>
	internal int MinListenPort = 5000;

	/// <summary>
	/// The maximum port listen range
	/// </summary>
	internal int MaxListenPort = 10000;

	/// <summary>
	/// The maximum read and write rate
	/// </summary>
	internal int MaxTransferRate = short.MaxValue;

	/// <summary>
	/// The engine settings built from data.
	/// </summary>
	internal MonoTorrent.Client.EngineSettings EngineSettings 
	{
		get
		{
			// Every read builds new settings and draws a new listen port from MinListenPort to
			// MaxListenPort - 1, since Random.Next excludes its upper bound. The second limit is
			// MaxConnections / 20 but never below 10, so 200 gives 10.
			MonoTorrent.Client.EngineSettings settings = new MonoTorrent.Client.EngineSettings(TorrentService.DownloadDirectory,
				TorrentService.RandomSource.Next(MinListenPort, MaxListenPort),
				MaxConnections, Math.Max(MaxConnections / 20, 10), UploadRateLimit, DownloadRateLimit, Encryption == UpdatePolicy.Disallowed ? EncryptionTypes.None : (Encryption == 0 ? EncryptionTypes.RC4Full : EncryptionTypes.All))
			{
				PreferEncryption = (Encryption != UpdatePolicy.Disallowed),
				MaxReadRate = MaxTransferRate,
				MaxWriteRate = MaxTransferRate
			};

			return settings;
		}
	}
}
