// Stands in for the product's configuration store and the settings subsets that the scanning rules
// read (Enterprise.Configuration, Configuration.SecurityForExchange).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.Configuration
{
    public interface IConfigurationManager
    {
        T Load<T>();
    }

    public interface IInstallationIdentitySubset
    {
        Guid InstallationIdentifier { get; }
    }

    /// <summary>
    /// Holds the subsets it was given and hands out the one of the asked type.
    /// </summary>
    public sealed class ConfigurationStore : IConfigurationManager
    {
        private readonly object[] _subsets;

        public ConfigurationStore(params object[] subsets)
        {
            _subsets = subsets;
        }

        public T Load<T>()
        {
            var subset = _subsets.OfType<T>().ToArray();
            if (subset.Length == 0)
            {
                throw new KeyNotFoundException("The configuration holds no " + typeof(T).Name);
            }

            return subset[0];
        }
    }
}

namespace Enterprise.Configuration.Subsets.Updates
{
    public interface IUpdateStatus
    {
        bool IsConsistent { get; }
    }
}

namespace Configuration.SecurityForExchange
{
    public interface IMessageHeadersWriteSettings
    {
        bool WriteMessageHeaders { get; }
    }
}

namespace Configuration.SecurityForExchange.Backup
{
    public interface IBackupReleaseAsIsPrivateKeySubset
    {
        /// <summary>
        /// This server's RSA private key, PKCS#1 DER.
        /// </summary>
        byte[] Key { get; }
    }

    public interface IBackupReleaseAsIsPublicKeyListSubset
    {
        IEnumerable<BackupReleaseAsIsPublicKey> Items { get; }
    }

    public sealed class BackupReleaseAsIsPublicKey
    {
        public string ServerId { get; set; }

        /// <summary>
        /// The server's RSA public key, PKCS#1 DER.
        /// </summary>
        public byte[] Key { get; set; }
    }
}

namespace Configuration.SecurityForExchange.ExchangeServer
{
    public interface IServerProductInstallation3
    {
        string ServerIdentifier { get; }
    }
}

namespace Configuration.SecurityForExchange
{
    public sealed class MessageHeadersWriteSettings : IMessageHeadersWriteSettings
    {
        public bool WriteMessageHeaders { get; set; }
    }
}
