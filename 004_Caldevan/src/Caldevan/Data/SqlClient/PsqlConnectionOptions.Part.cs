using System;
using Core.Common;

namespace Caldevan.Data.SqlClient
{
    internal sealed partial class PsqlConnectionOptions
    {
        private string serverDsn;

        /// <summary>
        /// Reads the provider's own keywords after the common ones. Database name and server DSN
        /// exclude each other; with neither, the DSN is the demo database. The primary server
        /// (host, port) is entry 0 of AlternateServers, followed by one entry per comma-separated
        /// "host=..;port=.." group of the alternate servers setting.
        /// </summary>
        protected override void LoadSettings()
        {
            base.LoadSettings();

            host = GetSettingOrDefault(Keywords.HostKey, Defaults.DefaultServerName);
            port = GetIntSetting(Keywords.Port, Defaults.DefaultPort);
            databaseName = GetSettingOrDefault(Keywords.DatabaseName, Defaults.DefaultDatabaseName);
            serverDsn = GetSettingOrDefault(Keywords.ServerDsn, Defaults.DefaultDsn);
            dbFileDirectoryPath = GetSettingOrDefault(Keywords.DbFileDirectoryPath, null);
            encoding = GetSettingOrDefault(Keywords.Encoding, Defaults.DefaultEncoding);
            encrypt = ParseParameterMode(GetSettingOrDefault(Keywords.Encrypt, Defaults.DefaultEncrypt));
            encryption = ParseEncryption(GetSettingOrDefault(Keywords.Encryption, Defaults.DefaultEncryption));
            enableIpv6 = GetBoolSetting(Keywords.EnableIpv6, false);
            parameterMode = ParameterMode;
            loadBalancing = GetBoolSetting(Keywords.LoadBalancing, false);
            longDataChunkSize = GetIntSetting(Keywords.LongDataChunkSize, Defaults.DefaultLongDataChunkSize);
            maxLobSize = GetIntSetting(Keywords.MaxLobSize, Defaults.DefaultMaxLobSize);
            initializationString = GetSettingOrDefault(Keywords.InitializationString, Defaults.DefaultInitializationString);
            timestampType = ParseTimestampType(Keywords.Timestamp, GetSettingOrDefault(Keywords.Timestamp, Defaults.DefaultTimestampType));
            referenceTimeType = RegisterAlias(Keywords.TimeType, GetSettingOrDefault(Keywords.TimeType, Defaults.DefaultTimeType));
            pvTranslate = ParsePVTranslate(Keywords.PVTranslate, GetSettingOrDefault(Keywords.PVTranslate, Defaults.DefaultPVTranslate));

            if (!string.IsNullOrEmpty(databaseName) && !string.IsNullOrEmpty(serverDsn))
            {
                throw CommonHelper.MutuallyExclusiveOptions(Keywords.DatabaseName, Keywords.ServerDsn);
            }
            if (string.IsNullOrEmpty(databaseName) && string.IsNullOrEmpty(serverDsn))
            {
                serverDsn = Defaults.DefaultDemoDatabase;
            }

            LoadAlternateServers(this[Keywords.AlternateServers]);
        }

        private void LoadAlternateServers(string servers)
        {
            string[] groups = (servers == null) ? new string[0] : servers.Split(',');
            alternateServers = new ServerEndpoint[groups.Length + 1];
            alternateServers[0] = new ServerEndpoint(host, this[Keywords.Port]);

            for (int i = 0; i < groups.Length; i++)
            {
                string serverHost = null;
                string serverPort = null;

                foreach (string pair in groups[i].Split(';'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals < 0)
                    {
                        continue;
                    }

                    string key = pair.Substring(0, equals).Trim().ToLowerInvariant();
                    if (key == Keywords.HostKey)
                    {
                        serverHost = pair.Substring(equals + 1).Trim();
                    }
                    else if (key == Keywords.Port)
                    {
                        serverPort = pair.Substring(equals + 1).Trim();
                    }
                }

                alternateServers[i + 1] = new ServerEndpoint(serverHost, serverPort);
            }
        }

        internal string Host
        {
            get { return host; }
        }

        internal string ServerDsn
        {
            get { return serverDsn; }
        }

        internal string DbFileDirectoryPath
        {
            get { return dbFileDirectoryPath; }
        }

        internal string Encoding
        {
            get { return encoding; }
        }

        internal bool LoadBalancing
        {
            get { return loadBalancing; }
        }

        internal int LongDataChunkSize
        {
            get { return longDataChunkSize; }
        }

        internal int MaxLobSize
        {
            get { return maxLobSize; }
        }

        internal string InitializationString
        {
            get { return initializationString; }
        }
    }
}
